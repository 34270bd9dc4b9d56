namespace OPlanner
{
    // Where an object stands in a course: in the ordered list (it is joined by the legs) or in the fixed list
    public enum CourseObjectType
    {
        Ordered,
        Fixed
    }

    public enum CourseViewType
    {
        Outline,
        All,
        Preview,
        HideAll
    }

    public enum DrawingMode
    {
        None,
        Freehand
    }

    public enum ToolType
    {
        Select,
        RemovePoint,
        CreateNormalPoint,
        CreateQuadraticBezierPoint
    }

    public enum CreateMode
    {
        None
    }

    // What changed in the objects given to OCurrentInfo.ObjectsUpdated
    public enum UpdateType
    {
        Redraw,
        Position,
        Rotate,
        Drawing,
        FreehandDrawing,
        Description,
        Code
    }

    public enum AutoManual
    {
        Auto,
        Manual
    }

    public enum AutoManualNone
    {
        Auto,
        Manual,
        None
    }

    // The point of a path segment
    public enum PointType
    {
        Start,
        End,
        Control
    }

    // Where a copied object came from, and so where it is pasted
    public enum CopyParentType
    {
        OPlannerData,
        CourseOrdered,
        CourseFixed
    }
}
