namespace Pilot.Xps.Domain
{
    public enum GraphicLayerOption
    {
        InjectFloatingRelatable,
        ForceInject,
        KeepAllAsFloating,
        LoseGraphicLayers
    }

    public static class GraphicLayerOptionExtensions
    {
        /// <summary>
        /// True for the options that place every element the same way, whether the document is
        /// signed or not.
        /// </summary>
        public static bool FloatingUnrelatable(this GraphicLayerOption option)
        {
            return option == GraphicLayerOption.ForceInject || option == GraphicLayerOption.KeepAllAsFloating;
        }
    }
}
