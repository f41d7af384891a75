/*
 * Choices for where messages sit and how a scale range is chosen.
 */
namespace OpenGLCanvas2DProps.HUDs
{
    public enum MessagePlacementType
    {
        Center,
        TopLeft
    }

    public enum ScaleRangeType
    {
        Global,
        Local,
        Custom
    }
}
