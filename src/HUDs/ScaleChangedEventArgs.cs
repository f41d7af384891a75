/*
 * Immutable event payload holding a scale's range type and its minimum and maximum, all set once
 * through the constructor.
 */
using System;
namespace OpenGLCanvas2DProps.HUDs
{
    public class ScaleChangedEventArgs : EventArgs
    {
        public ScaleChangedEventArgs(ScaleRangeType rangeType, float minValue, float maxValue)
        {
            RangeType = rangeType;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public ScaleRangeType RangeType { get; }
        public float MinValue { get; }
        public float MaxValue { get; }
    }
}
