namespace Pilot.Xps.Domain
{
    public enum GraphicLayerOption
    {
        InjectFloatingRelatable,
        ForceInject,
        KeepAllAsFloating,
        LoseGraphicLayers
    }
}
