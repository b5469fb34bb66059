/*
 * Defines two enums: one picks whether a color applies to fill, stroke or both, the other lists
 * reference kinds.
 */
using OPCUAViewModel;

namespace SVGHelper
{
    public enum ColorMode
    {
        Fill = 0,
        Stroke = 1,
        Both = 2,
    }



    /// <summary>
    /// Nine kinds with explicit values zero through eight.
    /// </summary>
    public enum ReferenceType
    {
        Expression = 0,
        ReverseExpression = 1,
        Tag = 2,
        Animation = 3,
        Command = 4,
        AnimationExpression = 5,
        CommandExpresion = 6,
        CommandTags = 7,
        IDynamicTag = 8,
    }
}
