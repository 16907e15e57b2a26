namespace BloomPostprocess
{
    //how bright a part must be to glow, how far the glow spreads, and how glow and scene are mixed
    public class BloomSettings
    {
        public float bloomThreshold;
        public float blurAmount;
        public float bloomIntensity;
        public float baseIntensity;
        public float bloomSaturation;
        public float baseSaturation;

        public BloomSettings(float bloomThreshold, float blurAmount, float bloomIntensity,
            float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            this.bloomThreshold = bloomThreshold;
            this.blurAmount = blurAmount;
            this.bloomIntensity = bloomIntensity;
            this.baseIntensity = baseIntensity;
            this.bloomSaturation = bloomSaturation;
            this.baseSaturation = baseSaturation;
        }

        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings(0.3f, 3, 1.2f, 1, 1, 1)
        };
    }
}
