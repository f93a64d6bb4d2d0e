/*
 * Chooses loading-screen illustrations and loads their textures. A shuffled deck deals each story
 * index once per round and avoids repeating the last one across a reshuffle. The static class
 * starts asynchronous loads for all stories on the first call to any entry point. Each finished
 * load is read and cached the first time it is checked, with a warning when the asset is missing.
 * Prepare is a coroutine that waits for every load and then fills the cache.
 */
using System.Collections;
using UnityEngine;

namespace DralaRo
{
    public sealed class StudyLoadingStoryDeck
    {
        /// <summary>
        /// remaining counts the undealt cards, which are taken from the end of the array downward.
        /// last keeps the previous card across reshuffles.
        /// </summary>
        readonly int[] cards; readonly System.Random random; int remaining; int last = -1;
        public StudyLoadingStoryDeck(int count, int? seed = null)
        {
            // An empty deck is rejected, so Next always has at least one card to deal.
            if (count < 1) throw new System.ArgumentOutOfRangeException("count");
            cards = new int[count];
            random = seed.HasValue ? new System.Random(seed.Value) : new System.Random();
        }
        public int Next()
        {
            // Refills and shuffles with Fisher–Yates only once every card of the round has been
            // dealt.
            if (remaining == 0)
            {
                for (int i = 0; i < cards.Length; i++) cards[i] = i;
                for (int i = cards.Length - 1; i > 0; i--)
                {
                    int j = random.Next(i + 1);
                    (cards[i], cards[j]) = (cards[j], cards[i]);
                }
                // The next card is dealt from the end. If that card equals the one just dealt, it
                // is swapped with the first. For count 3, last = 2 and shuffle [1,0,2], the array
                // becomes [2,0,1] and 1 is dealt. With a single card a repeat can't be avoided.
                if (cards.Length > 1 && cards[cards.Length - 1] == last)
                {
                    (cards[0], cards[cards.Length - 1]) = (cards[cards.Length - 1], cards[0]);
                }
                remaining = cards.Length;
            }
            last = cards[--remaining];
            return last;
        }
    }

    public static class StudyLoadingStories
    {
        public readonly struct Story
        {
            public readonly string resource, caption;
            public readonly Rect uv;
            public readonly float aspect;
            public Story(string resource, string caption, Rect uv, float aspect)
            { this.resource = resource; this.caption = caption; this.uv = uv; this.aspect = aspect; }
        }

        static readonly Story[] stories = {
            new Story("Title/OnsenDay", "建てる、営業する、結果を見て整える。", new Rect(0f,0f,1f,1f), 1.7777778f)
        };
        public static int Count => stories.Length;
        static ResourceRequest[] requests;
        static Texture2D[] textures;
        static bool[] checkedAssets;
        static StudyLoadingStoryDeck deck;
        /// <summary>
        /// Clears the statics at subsystem registration, so a play session without a domain reload
        /// starts fresh.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)] static void Reset() { requests = null; textures = null; checkedAssets = null; deck = null; }
        public static Story Get(int index) { return stories[index]; }
        public static void Begin()
        {
            // requests doubles as the started flag, so later calls return without reloading.
            if (requests != null) return;
            requests = new ResourceRequest[Count]; textures = new Texture2D[Count]; checkedAssets = new bool[Count]; deck = new StudyLoadingStoryDeck(Count);
            for (int i = 0; i < Count; i++) requests[i] = Resources.LoadAsync<Texture2D>(stories[i].resource);
        }
        public static int Pick() { Begin(); return deck.Next(); }
        public static bool TryGetTexture(int index, out Texture2D texture)
        {
            Begin(); texture = null;
            // Returns false for an out-of-range index or a load that hasn't finished yet.
            if (index < 0 || index >= Count || !requests[index].isDone) return false;
            // Reads the asset and logs the warning only once per index.
            if (!checkedAssets[index])
            {
                checkedAssets[index] = true; textures[index] = requests[index].asset as Texture2D;
                if (textures[index] == null) Debug.LogWarning("ロード画面の絵を読めませんでした：" + stories[index].resource);
            }
            texture = textures[index]; return texture != null;
        }
        public static IEnumerator Prepare()
        {
            // Yielding a ResourceRequest suspends the coroutine until that load completes. The
            // loop that follows then caches every texture.
            Begin(); foreach (ResourceRequest request in requests) yield return request;
            for (int i = 0; i < Count; i++) TryGetTexture(i, out _);
        }
    }
}
