Placeholder for the shader "ConstructionGhost": the Unity stand-in draws nothing, so no shader code is needed.
