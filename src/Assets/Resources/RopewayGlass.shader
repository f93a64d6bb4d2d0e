Placeholder for the shader "RopewayGlass": the Unity stand-in draws nothing, so no shader code is needed.
