Placeholder for the shader "Office/OfficePaintProjection": the Unity stand-in draws nothing, so no shader code is needed.
