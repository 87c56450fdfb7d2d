namespace WPFLight.Components
{
    /// <summary>
    /// The size of a grid row or column: fixed pixels, a share of the rest (star) or its widest child (auto).
    /// </summary>
    public struct GridLength
    {
        public GridLength(float value, GridUnitType unitType)
        {
            Value = value;
            UnitType = unitType;
        }

        public static GridLength Star => new GridLength(1, GridUnitType.Star);

        internal static GridLength Auto => new GridLength(0, GridUnitType.Auto);

        internal float Value { get; }

        internal GridUnitType UnitType { get; }
    }
}
