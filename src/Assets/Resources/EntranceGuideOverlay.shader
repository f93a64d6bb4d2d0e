Placeholder for the shader "EntranceGuideOverlay": the Unity stand-in draws nothing, so no shader code is needed.
