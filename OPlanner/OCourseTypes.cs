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
        /// <summary>
        /// Clear sets this view.
        /// </summary>
        Outline,
        All,
        /// <summary>
        /// In this view, descriptions with no sheet show a placeholder, and drawings show no point
        /// adorners.
        /// </summary>
        Preview,
        HideAll
    }

    // How a drawing is drawn: by dragging the mouse, or a click for each point
    public enum DrawingMode
    {
        None,
        Freehand,
        PointByPoint
    }

    public enum ToolType
    {
        Select,
        Create,
        /// <summary>
        /// These three tools act on the points of a selected drawing object.
        /// </summary>
        RemovePoint,
        CreateNormalPoint,
        CreateQuadraticBezierPoint
    }

    // The object that the Create tool makes: each value is the name of its class
    public enum CreateMode
    {
        None,
        OControl,
        OStart,
        OFinish,
        OCrossingPoint,
        ODrinksPoint,
        OFirstAidPoint,
        OOOBCross,
        OCourseDescriptions,
        OText,
        OInvisiblePoint,
        OLine,
        OTapedRoute,
        OUncrossableBoundary,
        OOOBArea,
        OAreaBlock
    }

    // What changed in the objects given to OCurrentInfo.ObjectsUpdated
    public enum UpdateType
    {
        Redraw,
        Position,
        Rotate,
        /// <summary>
        /// Both of these make drawing visuals reload their path geometry.
        /// </summary>
        Drawing,
        FreehandDrawing,
        /// <summary>
        /// Description and Code make a course description visual redraw its sheet.
        /// </summary>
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
