using DralaRo;
using UnityEngine.StandIn;
using Xunit;
using static DralaRo.Tests.Town;

namespace DralaRo.Tests
{
    public sealed class TitleTests
    {
        [Fact]
        public void NewGameLeadsThroughTheOpeningStoryToTheFirstPlanningMonth()
        {
            Player p = NewTown();
            Assert.Equal(0, Game.Save.month);
            Assert.Equal(EconomyDifficulty.Relaxed, Game.Save.difficulty);
            Assert.Contains("宿をひと部屋広げよう", p.Show());
        }
    }
}
