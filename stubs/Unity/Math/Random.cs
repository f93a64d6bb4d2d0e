// Stand-in for Unity's API (math), written from this game's calls: state and real results, no rendering.
using System;

namespace UnityEngine
{
    public static partial class Random
    {
    }
}
