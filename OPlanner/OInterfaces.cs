/*
 * Small capability interfaces that course objects implement, so that a panel can ask an object for
 * a part by type rather than by class. ObjectProperties passes each interface type to GetObject
 * and shows the matching editor only when a part comes back, so adding one of these interfaces to
 * a class makes its editor appear for that object.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace OPlanner
{
    public interface IOData
    {
        /// <summary>
        /// OData's version returns the object itself when it is an instance of the type, else null;
        /// being virtual, an override may return a different object.
        /// </summary>
        OData GetObject(Type type);
    }

    public interface IBaseObject : IOData
    {
    }

    public interface IRepresentable
    {
    }

    public interface ICodeObject
    {
        string ObjectCode { get; }
    }

    public interface ITextDescription
    {
        /// <summary>
        /// ObjectProperties treats a null value as empty when comparing it with its edit box.
        /// </summary>
        string TextDescription { get; set; }
    }

    public interface ISymbolDescription
    {
        string GetDescription(int column);
        Size GetFeatureSize();
        void SetDescription(int column, string code);
        void SetFeatureSize(double x, double y);
    }

    public interface ISymbolTextDescription
    {
    }

    public interface IMapObject
    {
        double X { get; set; }
        double Y { get; set; }
        int Depth { get; }
        Point GetCentre();
    }

    public interface IRotatableObject
    {
        double Rotation { get; set; }
    }

    public interface IOpacityObject
    {
        double Opacity { get; set; }
    }

    public interface IConnectableObject : IOData
    {
        Point? GetLineStart(Point? nextPoint);
        Point? GetLineEnd(Point? previousPoint);
        Point? GetLineStartTarget();
        Point? GetLineEndTarget();
        bool ContainsPoint(Point? point);
        Point GetCentre();
    }

    public interface IAutoRotate
    {
        double GetRotation(Point? nextPoint);
    }

    public interface IAutoJoin
    {
        bool AutoJoin { get; set; }
    }

    public interface IGetVisual
    {
        FrameworkElement GetVisual(CourseViewType viewType);
        FrameworkElement GetOutlineVisual();
        Rect GetVisualBounds(Transform transform);
    }

    public interface IGlobalObject
    {
        bool DisplayGlobally { get; set; }
    }

    public interface IAllControls
    {
    }

    public interface ICourseObject
    {
        CourseObjectType DefaultObjectType { get; }
    }

    public interface IOneSizeable
    {
        double Size { get; set; }
    }

    public interface IText
    {
        string Text { get; set; }
    }

    public interface IObjectRef
    {
        OBaseObject TargetObject { get; }
    }
}
