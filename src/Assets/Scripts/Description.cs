/*
 * Groups the four text parts shown for a facility (summary, effect, condition and caution) as
 * readonly fields set once by the constructor, so an instance never changes after creation.
 */
namespace DralaRo
{
    // 施設メニュー・施設詳細・街作りで同じ文面を使うための定義です。
    // 数値そのものは別クラスの計算に残し、ここには「何をするか」「満たす条件」「注意点」だけを書きます。
    public sealed class FacilityDescription
    {
        public readonly string summary;
        public readonly string effect;
        public readonly string condition;
        public readonly string caution;
        public FacilityDescription(string summary, string effect, string condition, string caution)
        {
            this.summary = summary;
            this.effect = effect;
            this.condition = condition;
            this.caution = caution;
        }
    }
}
