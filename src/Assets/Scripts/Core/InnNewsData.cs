/*
 * Serializable story entries with text, condition and rival fields, a once flag, a category and an
 * earliest year, grouped in a catalogue array.
 */
using System;
using UnityEngine;

namespace DralaRo
{
    [Serializable]
    public sealed class NewsStory
    {
        public string id, title, lead, body, condition, rival, reference, after;
        public bool once;
        public int category, earliestYear;
    }
    [Serializable]
    public sealed class NewsCatalogue { public NewsStory[] stories; }
}
