/*
 * Defines the objects a course planner can place and reference on a map: a dashed route line, a
 * free text label, an invisible connection point, references that stand in for other objects by
 * code, and course controls that work out where their number label goes, plus a description symbol
 * built from XAML markup. Each persistent object writes itself to an XmlElement with
 * GetXmlElement, adding only attributes that differ from the constructor defaults, and reads them
 * back in Load after base.Load has succeeded. Clone creates a fresh instance under the new parent
 * and then calls PopulateClone, and every override copies its own fields only after calling the
 * base version. References resolve their target through the OPlannerData reached from their
 * parent, so the target must already be registered there when a reference is loaded or cloned.
 * Drawing methods take colour, line width and control sizes from GetData.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Xml;

using Microsoft.Win32;
using System.Security.Principal;
using System.Windows.Markup;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using System.Reflection;
using OcadMapLibrary;
using System.Xml.Serialization;

using O = System.Windows.Application;

namespace OPlanner
{
     /// <summary>
     /// A linear drawing drawn as a dashed line, carrying a free text description and a flag for
     /// global display; it defaults to an ordered course object.
     /// </summary>
     public class OTapedRoute : OLinearDrawingObject, ITextDescription, IGlobalObject
     {
          #region ITextDescription Members
          /// <summary>
          /// Saved to XML only when it is neither null nor empty, so a missing attribute on load
          /// leaves it null.
          /// </summary>
          private string textDescription;
          #endregion

          #region IGlobalObject Members
          /// <summary>
          /// False by default and written to XML only when true.
          /// </summary>
          private bool displayGlobally;
          #endregion
          #region Constructors
          public OTapedRoute(OCodeContainer newParent)
               : base(newParent)
          {
               displayGlobally = false;
          }
          #endregion

          #region OObject Members
          public override string ObjectCodePrefix
          {
               get { return "T"; }
          }

          public override string XmlTag
          {
               get { return "OTapedRoute"; }
          }

          /// <summary>
          /// Builds an empty route under the new parent and lets PopulateClone copy the state, so
          /// subclasses must override both to get their own type and fields copied.
          /// </summary>
          public override OBaseObject Clone(OCodeContainer newParent)
          {
               OTapedRoute clone = new OTapedRoute(newParent);
               PopulateClone(clone);
               return clone;
          }

          public override CourseObjectType DefaultObjectType
          {
               get { return CourseObjectType.Ordered; }
          }
          #endregion

          #region ITextDescription Members
          public string TextDescription
          {
               get
               {
                    return textDescription;
               }
               set
               {
                    textDescription = value;
               }
          }

          /// <summary>
          /// The base copy runs first; the cast throws InvalidCastException if the clone is not an
          /// OTapedRoute.
          /// </summary>
          public override void PopulateClone(OBaseObject clone)
          {
               base.PopulateClone(clone);
               OTapedRoute t = (OTapedRoute)clone;
               t.TextDescription = TextDescription;
               t.DisplayGlobally = DisplayGlobally;
          }
          #endregion

          #region IXmlSerializable Members
          /// <summary>
          /// Default values are left out, so Load keeps the constructor defaults when an attribute
          /// is absent.
          /// </summary>
          public override XmlElement GetXmlElement(XmlDocument doc)
          {
               XmlElement element = base.GetXmlElement(doc);
               if (TextDescription != null && TextDescription != "")
                    element.SetAttribute("TextDescription", TextDescription);

               // bool.ToString writes "True", which Boolean.TryParse in Load reads back, since it
               // ignores case.
               if (displayGlobally)
                    element.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());
               return element;
          }

          /// <summary>
          /// If the base load fails, nothing of this type is read and false is returned; a missing
          /// or unparsable DisplayGlobally leaves the current value.
          /// </summary>
          public override bool Load(XmlNode node)
          {
               if (!base.Load(node))
                    return false;
               XmlAttribute att = node.Attributes["TextDescription"];
               if (att != null)
                    TextDescription = att.Value;

               att = node.Attributes["DisplayGlobally"];
               bool dispGlobally;
               if (att != null && Boolean.TryParse(att.Value, out dispGlobally))
                    displayGlobally = dispGlobally;

               return true;
          }
          #endregion

          #region IGlobalObject Members

          public bool DisplayGlobally
          {
               get
               {
                    return displayGlobally;
               }
               set
               {
                    displayGlobally = value;
               }
          }
          #endregion

          #region IDrawable Members
          /// <summary>
          /// Outline form is a fixed black line of thickness 1 with an 8-on, 2-off dash,
          /// independent of plan colours.
          /// </summary>
          public override FrameworkElement GetOutlineVisual()
          {
               GetData();
               Brush brush = Brushes.Black;

               System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
               // Path here is the route's inherited member; the WPF shape type is written out in
               // full because System.IO and System.Windows.Shapes both define a Path type.
               path.Data = Path.GetGeometry();
               path.Stroke = brush;
               path.StrokeThickness = 1;
               path.StrokeDashArray = new DoubleCollection(new double[] { 8, 2 });
               return path;
          }

          public override FrameworkElement GetVisual(CourseViewType viewType)
          {
               OPlannerData data = GetData();
               // The control colour is a string parsed by ColorConverter, and a string it cannot
               // read throws instead of falling back to a colour.
               Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

               System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
               path.Data = Path.GetGeometry();
               path.Stroke = brush;
               path.StrokeThickness = data.LineWidth;
               // WPF measures dash lengths in multiples of StrokeThickness, so dividing by the
               // line width keeps the absolute lengths at 8 and 2; with LineWidth 2 the array is
               // {4, 1}, which still draws 8 units on and 2 off.
               path.StrokeDashArray = new DoubleCollection(new double[] { 8 / data.LineWidth, 2 / data.LineWidth });
               return path;
          }
          #endregion
     }

     #region OText class

     /// <summary>
     /// A text label placed on the map, fixed rather than ordered within a course, with its own
     /// font size and global display flag.
     /// </summary>
     public class OText : OOpacityMapObject, ICodeObject, IText, IGlobalObject, IOneSizeable, ICourseObject, IGetVisual
     {
          #region IGlobalObject Members
          private bool displayGlobally;
          #endregion

          #region IOneSizeable Members
          /// <summary>
          /// Font size in WPF units; written to XML only when it differs from
          /// OPlannerDefaults.OTextSize.
          /// </summary>
          private double size;
          #endregion

          #region IText Members
          private string text;
          #endregion

          #region Constructors
          public OText(OCodeContainer newParent)
               : base(newParent)
          {
               displayGlobally = false;
               size = OPlannerDefaults.OTextSize;
               // Starts empty rather than null, so GetVisualBounds can search the text for line
               // breaks straight after construction.
               text = "";
          }
          #endregion

          #region IText Members
          public string Text
          {
               get
               {
                    return text;
               }
               set
               {
                    text = value;
               }
          }
          #endregion

          #region IOPrefixedObject Members

          public override string ObjectCodePrefix
          {
               get { return "TXT"; }
          }

          public override string XmlTag
          {
               get { return "OText"; }
          }

          /// <summary>
          /// Base state is copied first, then text, display flag and size.
          /// </summary>
          public override void PopulateClone(OBaseObject clone)
          {
               base.PopulateClone(clone);
               OText t = (OText)clone;
               t.Text = Text;
               t.DisplayGlobally = DisplayGlobally;
               t.Size = Size;
          }

          public override OBaseObject Clone(OCodeContainer newParent)
          {
               OText clone = new OText(newParent);
               PopulateClone(clone);
               return clone;
          }
          #endregion

          #region IXmlSerializable Members
          public override XmlElement GetXmlElement(XmlDocument doc)
          {
               XmlElement element = base.GetXmlElement(doc);
               if (Text != null && Text != "")
                    element.SetAttribute("Text", Text);

               if (displayGlobally)
                    element.SetAttribute("DisplayGlobally", DisplayGlobally.ToString());

               // Written with the invariant culture so the decimal separator is always '.',
               // whatever the machine's locale; Load parses it back through
               // OPlannerHelper.TryParseDouble.
               if (size != OPlannerDefaults.OTextSize)
                    element.SetAttribute("Size", size.ToString(CultureInfo.InvariantCulture));

               return element;
          }

          /// <summary>
          /// Absent or unparsable attributes leave the current values; false comes back only when
          /// the base load fails.
          /// </summary>
          public override bool Load(XmlNode node)
          {
               if (!base.Load(node))
                    return false;
               XmlAttribute att = node.Attributes["Text"];
               if (att != null)
                    Text = att.Value;

               att = node.Attributes["DisplayGlobally"];
               bool dispGlobally;
               if (att != null && Boolean.TryParse(att.Value, out dispGlobally))
                    displayGlobally = dispGlobally;

               att = node.Attributes["Size"];
               double sizeParse;
               if (att != null && OPlannerHelper.TryParseDouble(att.Value, out sizeParse))
                    size = sizeParse;

               return true;
          }
          #endregion

          #region IOneSizeable Members
          public double Size
          {
               get
               {
                    return size;
               }
               set
               {
                    size = value;
               }
          }
          #endregion

          #region ICourseObject Members

          /// <summary>
          /// Text labels are fixed course objects and not part of the ordered sequence.
          /// </summary>
          public virtual bool IsFixedObject
          {
               get { return true; }
          }

          public virtual bool IsOrderedObject
          {
               get { return false; }
          }


          public virtual CourseObjectType DefaultObjectType
          {
               get { return CourseObjectType.Fixed; }
          }
          #endregion

          #region IGlobalObject Members
          public bool DisplayGlobally
          {
               get
               {
                    return displayGlobally;
               }
               set
               {
                    displayGlobally = value;
               }
          }
          #endregion

          #region IDrawable Members
          /// <summary>
          /// Same text and size as the normal visual, but black and light weight.
          /// </summary>
          public FrameworkElement GetOutlineVisual()
          {
               GetData();
               Brush brush = Brushes.Black;

               TextBlock tb = new TextBlock();
               tb.Text = Text;
               tb.Foreground = brush;
               tb.FontSize = Size;
               tb.FontWeight = FontWeights.Light;
               return tb;
          }

          /// <summary>
          /// Uses the plan's control colour; the viewType argument does not change the result.
          /// </summary>
          public FrameworkElement GetVisual(CourseViewType viewType)
          {
               OPlannerData data = GetData();
               Brush brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(data.ControlColour));

               TextBlock tb = new TextBlock();
               tb.Text = Text;
               tb.Foreground = brush;
               tb.FontSize = Size;
               return tb;
          }

          /// <summary>
          /// The width comes from a measured TextBlock, but the height is estimated from the line
          /// count. For example, size 12 and text "A\nB" give two lines, so the height is 12 * 2 *
          /// 1.2 = 28.8 and the width is the measured width plus 6. The rectangle always starts at
          /// (0, 0).
          /// </summary>
          public Rect GetVisualBounds(Transform transform)
          {
               TextBlock tb = new TextBlock();
               tb.Text = Text;
               tb.FontSize = Size;
               // Measuring with infinite space yields the text's natural unwrapped size.
               tb.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

               Size s = tb.DesiredSize;
               // Adds half the font size as horizontal padding.
               s.Width += Size / 2;

               // Work out heights
               int index = 0;
               int numLines = 1;
               // Counts '\n' characters, moving one past each match so the next search goes
               // forward; text with no line break counts as one line.
               while ((index = Text.IndexOf("\n", index)) >= 0)
               {
                    index++;
                    numLines++;
               }
               // 1.2 is the line height factor applied per line, replacing the measured height.
               s.Height = Size * numLines * 1.2;
               return new Rect(s);
          }

          public override bool IsCentred
          {
               get { return false; }
          }

          #endregion
     }
     #endregion

     /// <summary>
     /// A point that joins course lines without drawing a control: connections meet at its centre,
     /// it has no outline, and auto join starts on.
     /// </summary>
     public class OInvisiblePoint : OMapObject, IConnectableObject, IAutoJoin, ICourseObject, IGetVisual
     {
          #region Constructors
          public OInvisiblePoint(OCodeContainer newParent)
               : base(newParent)
          {
               autoJoin = true;
          }
          #endregion

          #region OObject Members
          public override string ObjectCodePrefix
          {
               get { return "P"; }
          }

          public override string XmlTag
          {
               get { return "OInvisiblePoint"; }
          }

          public override OBaseObject Clone(OCodeContainer newParent)
          {
               OInvisiblePoint clone = new OInvisiblePoint(newParent);
               PopulateClone(clone);
               return clone;
          }
          #endregion

          #region ICourseObject Members
          public virtual bool IsFixedObject
          {
               get { return false; }
          }

          public virtual bool IsOrderedObject
          {
               get { return true; }
          }


          public virtual CourseObjectType DefaultObjectType
          {
               get { return CourseObjectType.Ordered; }
          }
          #endregion

          #region IConnectableObject Members

          /// <summary>
          /// Each connection method returns the centre whatever the neighbouring point is, so lines
          /// run straight into the point.
          /// </summary>
          public Point? GetLineStart(Point? nextPoint)
          {
               return GetCentre();
          }

          public Point? GetLineEnd(Point? previousPoint)
          {
               return GetCentre();
          }

          public Point? GetLineStartTarget()
          {
               return GetCentre();
          }

          public Point? GetLineEndTarget()
          {
               return GetCentre();
          }

          /// <summary>
          /// Returns false for any point.
          /// </summary>
          public bool ContainsPoint(Point? point)
          {
               return false;
          }
          #endregion

          #region IAutoJoin Members
          private bool autoJoin;

          public bool AutoJoin
          {
               get
               {
                    return autoJoin;
               }
               set
               {
                    autoJoin = value;
               }
          }

          /// <summary>
          /// Base state is copied first, then the auto join flag.
          /// </summary>
          public override void PopulateClone(OBaseObject clone)
          {
               base.PopulateClone(clone);
               OInvisiblePoint t = (OInvisiblePoint)clone;
               t.AutoJoin = AutoJoin;
          }
          #endregion

          #region IXmlSerializable Members
          public override XmlElement GetXmlElement(XmlDocument doc)
          {
               XmlElement element = base.GetXmlElement(doc);
               // Only the non-default false is written; Convert.ToString gives "False", which
               // Boolean.TryParse reads back.
               if (!autoJoin)
                    element.SetAttribute("AutoJoin", Convert.ToString(autoJoin));

               return element;
          }

          public override bool Load(XmlNode node)
          {
               if (!base.Load(node))
                    return false;

               XmlAttribute att = node.Attributes["AutoJoin"];
               bool joinParse;
               if (att != null && Boolean.TryParse(att.Value, out joinParse))
                    autoJoin = joinParse;

               return true;
          }
          #endregion

          #region IDrawable Members
          /// <summary>
          /// There is no outline form, so callers get null.
          /// </summary>
          public FrameworkElement GetOutlineVisual()
          {
               return null;
          }

          /// <summary>
          /// Draws a circle of radius 3 at the origin. It is stroked only in Preview view, so other
          /// views show nothing visible, while the transparent fill, unlike a null fill, still
          /// takes part in WPF hit testing.
          /// </summary>
          public FrameworkElement GetVisual(CourseViewType viewType)
          {
               OPlannerData data = GetData();
               Brush brush = Brushes.Black;

               System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
               path.Data = GetGeometry();

               if (viewType == CourseViewType.Preview)
               {
                    path.Stroke = brush;
                    path.StrokeThickness = data.LineWidth;
               }

               path.Fill = Brushes.Transparent;
               return path;
          }


          /// <summary>
          /// Bounds include half the pen width; with LineWidth 1 and no transform the result is
          /// (-3.5, -3.5, 7, 7).
          /// </summary>
          public Rect GetVisualBounds(Transform transform)
          {
               Pen pen = new Pen(Brushes.Black, GetData().LineWidth);
               Geometry geom = GetGeometry();
               if (transform == null)
                    return geom.GetRenderBounds(pen);

               // The geometry is cloned before a transform is attached. Any existing transform is
               // added to the group first, so it applies before the caller's transform.
               geom = geom.Clone();
               TransformGroup group = new TransformGroup();
               if (geom.Transform != null)
                    group.Children.Add(geom.Transform.Clone());
               group.Children.Add(transform);
               geom.Transform = group;

               return geom.GetRenderBounds(pen);
          }

          /// <summary>
          /// A new geometry is made on each call, centred on the local origin.
          /// </summary>
          private Geometry GetGeometry()
          {
               return new EllipseGeometry(new Point(0, 0),
                    3, 3);
          }

          #endregion
     }

     #region ReferenceObjects

     /// <summary>
     /// Stands in for another object: representation, typed lookups and matching fall through to
     /// the target when this object's own base answers nothing.
     /// </summary>
     public class OObjectRef : OBaseObject, IObjectRef
     {
          #region Constructors
          public OObjectRef(OCodeContainer newParent)
               : base(newParent)
          {
          }
          #endregion

          #region IObjectRef Members
          /// <summary>
          /// Null when Load or PopulateClone could not resolve the target's code.
          /// </summary>
          private OBaseObject targetObject;

          public OBaseObject TargetObject
          {
               get { return targetObject; }
               set
               {
                    targetObject = value;
               }
          }
          #endregion

          #region IRepresentable Members

          public override object GetRepresentation()
          {
               if (TargetObject == null)
                    return null;
               return TargetObject.GetRepresentation();
          }
          #endregion

          #region OObject Members
          public override string ObjectCodePrefix
          {
               get { return "OR"; }
          }

          /// <summary>
          /// Lookups on the reference itself win; the target is asked only when the base returns
          /// null.
          /// </summary>
          public override OData GetObject(Type type)
          {
               OData baseData = base.GetObject(type);
               if (baseData != null)
                    return baseData;
               if (TargetObject == null)
                    return null;
               return TargetObject.GetObject(type);
          }

          public override bool MatchesObject(OBaseObject obj)
          {
               if (base.MatchesObject(obj))
                    return true;
               if (TargetObject == null)
                    return false;
               return TargetObject.MatchesObject(obj);
          }
          #endregion

          #region IXmlSerializable Members
          public override string XmlTag
          {
               get { return "OObjectRef"; }
          }

          /// <summary>
          /// The target is stored by its object code, so TargetObject must be set before saving.
          /// </summary>
          public override XmlElement GetXmlElement(XmlDocument doc)
          {
               XmlElement element = base.GetXmlElement(doc);
               element.SetAttribute("TargetObject", TargetObject.ObjectCode);
               return element;
          }

          /// <summary>
          /// Resolves the saved code through the parent's OPlannerData. False comes back when the
          /// attribute is missing, no plan data exists, or no object has that code, so the target
          /// must be loaded before any reference to it.
          /// </summary>
          public override bool Load(XmlNode node)
          {
               if (!base.Load(node))
                    return false;
               XmlAttribute att = node.Attributes["TargetObject"];
               if (att == null)
                    return false;
               OPlannerData planData = (OPlannerData)Parent.GetObject(typeof(OPlannerData));
               if (planData == null)
               {
                    TargetObject = null;
               }
               else
               {
                    TargetObject = planData.GetObjectByCode(att.Value);
               }

               if (TargetObject == null)
                    return false;

               return true;
          }

          public override OBaseObject Clone(OCodeContainer newParent)
          {
               OObjectRef objectRef = new OObjectRef(newParent);
               PopulateClone(objectRef);
               return objectRef;
          }

          /// <summary>
          /// The target is looked up again by code in the clone's own plan data, so the clone
          /// points at whichever object carries that code in its new context, or at null if there
          /// is none. The source's TargetObject must be set whenever plan data is found.
          /// </summary>
          public override void PopulateClone(OBaseObject clone)
          {
               base.PopulateClone(clone);
               OObjectRef t = (OObjectRef)clone;

               OPlannerData planData = (OPlannerData)clone.Parent.GetObject(typeof(OPlannerData));
               if (planData == null)
               {
                    t.TargetObject = null;
               }
               else
               {
                    t.TargetObject = planData.GetObjectByCode(TargetObject.ObjectCode);
               }
          }
          #endregion
     }

     /// <summary>
     /// A reference that can join course lines, with auto join on by default.
     /// </summary>
     public class OConnectableObjectRef : OObjectRef, IAutoJoin
     {
          #region Constructors
          public OConnectableObjectRef(OCodeContainer newParent)
               : base(newParent)
          {
               // True is the default, so only false is written to XML.
               autoJoin = true;
          }
          #endregion

          #region OObject Members
          public override string ObjectCodePrefix
          {
               get { return "COR"; }
          }
          #endregion

          #region IAutoJoin Members

          private bool autoJoin;

          public bool AutoJoin
          {
               get
               {
                    return autoJoin;
               }
               set
               {
                    autoJoin = value;
               }
          }
          #endregion

          #region IXmlSerializable Members
          public override string XmlTag
          {
               get { return "OConnectableObjectRef"; }
          }

          public override OBaseObject Clone(OCodeContainer newParent)
          {
               OConnectableObjectRef t = new OConnectableObjectRef(newParent);
               PopulateClone(t);
               return t;
          }

          /// <summary>
          /// Base state, including the re-resolved target, is copied before the auto join flag.
          /// </summary>
          public override void PopulateClone(OBaseObject clone)
          {
               base.PopulateClone(clone);
               OConnectableObjectRef t = (OConnectableObjectRef)clone;
               t.AutoJoin = AutoJoin;
          }

          public override XmlElement GetXmlElement(XmlDocument doc)
          {
               XmlElement element = base.GetXmlElement(doc);
               if (!autoJoin)
                    element.SetAttribute("AutoJoin", Convert.ToString(autoJoin));

               return element;
          }

          /// <summary>
          /// A missing or unparsable AutoJoin leaves the flag at its current value.
          /// </summary>
          public override bool Load(XmlNode node)
          {
               if (!base.Load(node))
                    return false;

               XmlAttribute att = node.Attributes["AutoJoin"];
               bool joinParse;
               if (att != null && Boolean.TryParse(att.Value, out joinParse))
                    autoJoin = joinParse;

               return true;
          }
          #endregion
     }

     /// <summary>
     /// A control placed in a course. It adds settings for the number label: a text mode
     /// (automatic, manual or none), an offset mode, and the manual offset and text.
     /// </summary>
     public class OCourseControl : OConnectableObjectRef
     {
          #region Constructors
          public OCourseControl(OCodeContainer newParent)
               : base(newParent)
          {
               // NaN marks an offset that has not been set, and such offsets are left out of the
               // XML.
               NumberXOffset = Double.NaN;
               NumberYOffset = Double.NaN;
               NumberType = AutoManualNone.Auto;
               NumberOffsetType = AutoManual.Auto;
               NumberText = "";
          }
          #endregion

          #region OObject Members
          public override string ObjectCodePrefix
          {
               get { return "CC"; }
          }

          public override string XmlTag
          {
               get { return "OCourseControl"; }
          }
          #endregion

          #region IXmlSerializable Members
          public override XmlElement GetXmlElement(XmlDocument doc)
          {
               XmlElement element = base.GetXmlElement(doc);
               if (!Double.IsNaN(NumberXOffset))
                    element.SetAttribute("NumberXOffset", Convert.ToString(NumberXOffset, CultureInfo.InvariantCulture));
               if (!Double.IsNaN(NumberYOffset))
                    element.SetAttribute("NumberYOffset", Convert.ToString(NumberYOffset, CultureInfo.InvariantCulture));
               if (NumberType != AutoManualNone.Auto)
                    element.SetAttribute("NumberType", NumberType.ToString());
               if (NumberOffsetType != AutoManual.Auto)
                    element.SetAttribute("NumberOffsetType", NumberOffsetType.ToString());
               // Text is saved only in Manual mode, since the NumberType setter clears it in any
               // other mode.
               if (NumberText != "" && NumberText != null && NumberType == AutoManualNone.Manual)
                    element.SetAttribute("NumberText", NumberText);
               return element;
          }

          /// <summary>
          /// NumberType is read before NumberText on purpose: the setter clears the text whenever
          /// the type is not Manual, so reading the text first would lose it.
          /// </summary>
          public override bool Load(XmlNode node)
          {
               if (!base.Load(node))
                    return false;
               XmlAttribute att = node.Attributes["NumberXOffset"];
               double xoffsetParse;
               if (att != null && OPlannerHelper.TryParseDouble(att.Value, out xoffsetParse))
                    NumberXOffset = xoffsetParse;

               att = node.Attributes["NumberYOffset"];
               double yoffsetParse;
               if (att != null && OPlannerHelper.TryParseDouble(att.Value, out yoffsetParse))
                    NumberYOffset = yoffsetParse;

               att = node.Attributes["NumberType"];
               // Enum.IsDefined with a string accepts only exact, case-sensitive member names, so
               // numeric or wrongly cased values are ignored rather than parsed.
               if (att != null && Enum.IsDefined(typeof(AutoManualNone), att.Value))
               {
                    NumberType = (AutoManualNone)Enum.Parse(typeof(AutoManualNone), att.Value);
               }

               att = node.Attributes["NumberOffsetType"];
               if (att != null && Enum.IsDefined(typeof(AutoManual), att.Value))
               {
                    NumberOffsetType = (AutoManual)Enum.Parse(typeof(AutoManual), att.Value);

               }
               att = node.Attributes["NumberText"];
               if (att != null)
                    NumberText = att.Value;

               return true;
          }

          public override OBaseObject Clone(OCodeContainer newParent)
          {
               OCourseControl objectRef = new OCourseControl(newParent);
               PopulateClone(objectRef);
               return objectRef;
          }

          /// <summary>
          /// NumberType is copied before NumberText for the same reason as in Load.
          /// </summary>
          public override void PopulateClone(OBaseObject clone)
          {
               base.PopulateClone(clone);
               OCourseControl t = (OCourseControl)clone;
               t.NumberXOffset = NumberXOffset;
               t.NumberYOffset = NumberYOffset;
               t.NumberType = NumberType;
               t.NumberText = NumberText;
               t.NumberOffsetType = NumberOffsetType;

          }
          #endregion

          public double NumberXOffset;
          public double NumberYOffset;

          private AutoManualNone numberType;

          /// <summary>
          /// Setting any mode other than Manual wipes the stored text.
          /// </summary>
          public AutoManualNone NumberType
          {
               get
               {
                    return numberType;
               }
               set
               {
                    numberType = value;
                    if (value != AutoManualNone.Manual)
                         NumberText = "";
               }
          }
          private string numberText;

          /// <summary>
          /// Never returns null; a null field reads as "".
          /// </summary>
          public string NumberText
          {
               get
               {
                    if (numberText == null)
                         return "";
                    return numberText;
               }
               set
               {
                    numberText = value;
               }
          }
          public AutoManual NumberOffsetType; // default to auto

          /// <summary>
          /// None gives "" and Manual gives the stored text. Auto asks the owning course; without a
          /// course it falls back to the target's object code, or "" if there is no target.
          /// </summary>
          public string GetNumberText()
          {
               if (NumberType == AutoManualNone.None)
                    return "";
               if (NumberType == AutoManualNone.Manual)
                    return NumberText;

               Course course = (Course)Parent.GetObject(typeof(Course));
               if (course == null)
               {
                    if (TargetObject != null)
                         return TargetObject.ObjectCode;
                    return "";
               }
               return course.GetNumberText(this);
          }

          /// <summary>
          /// Manual mode returns the stored offset as it is. Otherwise the label goes at a fixed
          /// distance from the control centre, along the bisector of the directions to the next and
          /// previous connectable objects, on the side away from the narrower angle between them.
          /// Targets that are not OControl get (0, 0).
          /// </summary>
          public Point GetNumberOffset()
          {
               // First check if the user has put in a manual offset
               if (NumberOffsetType == AutoManual.Manual)
               {
                    return new Point(NumberXOffset, NumberYOffset);
               }

               // Get the angle of the previous & next routegadge/start/finish

               OControl drawable = TargetObject as OControl;
               if (drawable == null)
                    return new Point(0, 0);
               Point pControl = drawable.GetCentre();

               // work out the default offset
               double offsetDist = GetData().ControlSize / 2 + GetData().NumberOffsetDistance;

               double? angleA = null;
               double? angleB = null;
               Course course = GetCourse();
               if (course != null)
               {
                    OBaseObject nextObj = course.GetNextConnectableObject(this);
                    if (nextObj != null)
                    {
                         IConnectableObject obj = (IConnectableObject)nextObj.GetObject(typeof(IConnectableObject));
                         if (obj != null)
                         {
                              Point? pCen = obj.GetCentre();
                              // Atan2 gives the direction to the next object, in radians within
                              // (-π, π].
                              angleA = Math.Atan2(pCen.Value.Y - pControl.Y, pCen.Value.X - pControl.X);
                         }
                    }

                    OBaseObject prevObj = course.GetPreviousConnectableObject(this);
                    if (prevObj != null)
                    {
                         IConnectableObject obj = (IConnectableObject)prevObj.GetObject(typeof(IConnectableObject));
                         if (obj != null)
                         {
                              Point? pCen = obj.GetCentre();
                              angleB = Math.Atan2(pCen.Value.Y - pControl.Y, pCen.Value.X - pControl.X);
                         }
                    }
               }

               // Control is the first or last control in this course.. We'll arbitrarily set the offset to be 135
               // degrees from the control
               if (angleA == null)
               {
                    // With one neighbour both angles become equal, so the label ends up directly
                    // opposite that neighbour.
                    if (angleB != null)
                         angleA = angleB.Value;
                    else
                         angleA = Math.PI * 3 / 4;
               }
               if (angleB == null)
               {
                    if (angleA != null)
                         angleB = angleA.Value;
                    else
                         angleB = Math.PI * 3 / 4;
               }

               // When the angles differ by less than π, their average lies inside the narrower
               // angle, so it is flipped. For example A = 0 and B = π/2 average to π/4 and,
               // flipped, give (-0.707d, -0.707d). For A = 0.9π and B = -0.9π the difference is
               // 1.8π, the average 0 already points away from both neighbours, and no flip is
               // needed.
               double directionScale = 1;
               if (Math.Abs(angleA.Value - angleB.Value) < Math.PI)
                    directionScale = -1;

               double avgAngle = (angleA.Value + angleB.Value) / 2;

               // check the direction
               Point offset = new Point();
               // With no neighbours both angles are 3π/4, the difference is 0, and the flip gives
               // (0.707d, -0.707d).
               offset.X = Math.Cos(avgAngle) * offsetDist * directionScale;
               offset.Y = Math.Sin(avgAngle) * offsetDist * directionScale;
               return offset;


          }

          #region IRepresentable Members
          /// <summary>
          /// Inside a course with a target this shows the control number, a ". " separator and the
          /// target code, for example "3. 101"; otherwise it falls back to the base representation.
          /// </summary>
          public override object GetRepresentation()
          {
               Course course = GetCourse();
               if (course != null)
               {
                    if (TargetObject != null)
                    {
                         string s = course.GetControlNum(this).ToString();
                         if (s != "")
                              s += ". ";
                         s += TargetObject.ObjectCode;
                         return s;
                    }
               }
               return base.GetRepresentation();
          }
          #endregion
     }
     #endregion
     /// <summary>
     /// A control description symbol read from XML: the columns it may fill, a code, optional text
     /// and rotation, and XAML markup that is either its own or taken from another symbol named as
     /// its base.
     /// </summary>
     public class DescriptionSymbol
     {

          #region Properties
          /// <summary>
          /// Returns the live list, so changes made by callers change the symbol; Load fills it
          /// only with values from 3 to 8.
          /// </summary>
          public List<int> TargetColumns
          {
               get { return targetColumns; }
          }
          private List<int> targetColumns; // each number represents an OCAD column number (starting at 3)
          public string SymbolCode
          {
               get { return symbolCode; }
          }
          private string symbolCode;
          /// <summary>
          /// Outer XML of the node's first child; null when the node has no children or after
          /// Clear.
          /// </summary>
          private string symbolXml;
          public string Text;

          private double rotation;
          private DescriptionManager parent;
          /// <summary>
          /// When set, GetSymbol draws the markup of the symbol with this code from the manager
          /// instead of symbolXml.
          /// </summary>
          private string baseSymbolCode;
          #endregion

          #region Constructors
          public DescriptionSymbol(DescriptionManager parentManager)
          {
               rotation = 0;
               parent = parentManager;
               targetColumns = new List<int>();
          }
          #endregion

          /// <summary>
          /// Parses the markup into a new element on each call and scales it to a square of side
          /// descriptionSize. Null comes back if the base symbol is unknown, there is no markup,
          /// parsing fails, the result is not a FrameworkElement, or its size is unset.
          /// </summary>
          public FrameworkElement GetSymbol(double descriptionSize, Brush mainBrush)
          {
               string xml = symbolXml;
               if (baseSymbolCode != null && baseSymbolCode != "")
               {
                    DescriptionSymbol baseSymbol = parent.GetSymbolByCode(baseSymbolCode);
                    if (baseSymbol == null)
                         return null;

                    xml = baseSymbol.symbolXml;
               }
               if (xml == null)
                    return null;

               FrameworkElement element;

               ParserContext context = new ParserContext();
               // Maps the default and x prefixes to the WPF XAML namespaces, so stored fragments
               // can leave out their xmlns declarations.
               context.XmlnsDictionary.Add("", "http://schemas.microsoft.com/winfx/2006/xaml/presentation");
               context.XmlnsDictionary.Add("x", "http://schemas.microsoft.com/winfx/2006/xaml");

               XmlTextReader reader;
               object obj;

               try
               {
                    reader = new System.Xml.XmlTextReader(xml, XmlNodeType.Element, context);
                    obj = System.Windows.Markup.XamlReader.Load(reader);
               }

               catch (Exception)
               {
                    return null;
               }
               if (!(obj is FrameworkElement))
                    return null;
               element = (FrameworkElement)obj;

               // An element 100 wide and 50 high with size 20 gets scales of 0.2 and 0.4. An
               // element with no explicit Width or Height has NaN there, which is rejected below.
               double hScale = descriptionSize / element.Width;
               double vScale = descriptionSize / element.Height;

               if (Double.IsNaN(hScale) || Double.IsNaN(vScale))
                    return null;

               if (rotation != 0)
               {
                    // The render transform applies after the layout scale, so the pivot is given
                    // in scaled units; 100 * 0.2 / 2 = 10, the middle of the 20-unit box. Rotation
                    // is in degrees.
                    element.RenderTransform = new RotateTransform(rotation, element.Width / 2 * hScale, element.Height / 2 * vScale);
               }

               element.LayoutTransform = new ScaleTransform(hScale, vScale);
               // The brush is registered under the key descriptionBrush in the element's
               // resources, so the symbol markup can refer to it by that key after loading.
               element.Resources.Add("descriptionBrush", mainBrush);
               return element;

          }

          /// <summary>
          /// Resets only the markup and the column list; code, text, base symbol and rotation keep
          /// their values.
          /// </summary>
          public void Clear()
          {
               symbolXml = null;
               targetColumns.Clear();
          }

          /// <summary>
          /// Returns false on a missing, non-integer or out-of-range column, or on a missing
          /// SymbolCode; columns parsed before a failure stay in the list.
          /// </summary>
          public bool Load(XmlNode node)
          {
               Clear();
               XmlAttribute att = node.Attributes["TargetColumns"];
               if (att == null)
                    return false;

               string s = att.Value;
               // Columns are comma separated, for example "3,5", and each must lie between 3 and
               // 8.
               string[] columns = s.Split(',');
               foreach (string column in columns)
               {
                    int c;
                    if (!Int32.TryParse(column, out c))
                         return false;
                    if (c < 3 || c > 8)
                         return false;
                    targetColumns.Add(c);
               }

               att = node.Attributes["SymbolCode"];
               if (att == null)
                    return false;
               symbolCode = att.Value;

               // Only the first child is kept, with its own tags, as the markup.
               if (node.ChildNodes.Count > 0)
               {
                    symbolXml = node.FirstChild.OuterXml;
               }

               att = node.Attributes["Text"];
               if (att != null)
                    Text = att.Value;

               att = node.Attributes["BaseSymbol"];
               if (att != null)
                    baseSymbolCode = att.Value;

               att = node.Attributes["Rotation"];
               double rotInput;
               // Parsed with the current culture, unlike the sizes read through OPlannerHelper,
               // and a missing or unparsable value leaves the current rotation.
               if (att != null && Double.TryParse(att.Value, out rotInput))
                    rotation = rotInput;
               return true;
          }

     }
}
