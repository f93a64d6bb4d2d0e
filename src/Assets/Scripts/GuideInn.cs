/*
 * Plain data for inns listed in a guide, and a standing pairing one inn with per-category points,
 * rank and rank change.
 */
using System.Linq; 
using MountainInn; 
using UnityEngine; 
 
namespace DralaRo 
{ 
    public sealed class GuideInn 
    { 
        public string id, name, style, signature, story; 
        public int region, specialty, grade, rooms, price, portrait, trajectory, seed; 
        public bool local; 
    } 
    public sealed class GuideStanding 
    { 
        /// <summary>
        /// Value treats any negative category as a request for the summed total.
        /// </summary>
        public GuideInn inn; public bool player, hasPrevious; public int rank, delta; public int[] points; public int Total => points.Sum(); public int Value(int category) => category < 0 ? Total : points[category]; 
    } 
} 
