/*
 * Each period and chart kind is a separate bit, so values can combine.
 */
namespace Talreren.App.Core.ViewModels
{
    public enum SubViewType
    {
        None,
        Day = 1 << 0,
        Week = 1 << 1,
        Month = 1 << 2,
        Column = 1 << 3,
        Line = 1 << 4,
        Pie = 1 << 5,
        /// <summary>
        /// Bar, Curve and Diagram reuse the Column, Line and Pie bits and compare equal to them.
        /// </summary>
        Bar = Column,
        Curve = Line,
        Diagram = Pie,
    }
}
