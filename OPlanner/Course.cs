/*
 * Keeps a course's objects in three lists: OObjects holds everything, OrderedObjects holds the
 * sequence the course runs through, and FixedObjects holds the rest. AddObject and AddObjectRef
 * pick a list from ICourseObject.DefaultObjectType, and RemoveObject takes matches out of all
 * three. GetXmlElement and Load write and rebuild the course as XML, with the ordered section
 * first and child elements chosen by tag name. The length methods walk OrderedObjects, adding
 * drawn line lengths and straight gaps between connectable objects, then turn screen pixels into
 * metres using the parent's MapScale. The other classes layer text, symbol codes, position,
 * opacity and rotation, and each override calls its base before doing its own work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Xml;

namespace OPlanner
{
    public class Course : OCodeContainer
    {
        /// <summary>
        /// Load rejects a course node whose Name attribute is missing or empty, so a saved course
        /// always has a non-empty name.
        /// </summary>
        public string Name;
        public double Climb;
        /// <summary>
        /// Metres added on top of the measured route. GetLength adds it before dividing by 1000, so
        /// it is in the same unit that GetLength(int, int) returns.
        /// </summary>
        public double ExtraLength = 0;
        /// <summary>
        /// Serialised only when true; when the attribute is absent, Load keeps the current value.
        /// </summary>
        public bool TapesToFinish = false;

        /// <summary>
        /// Each add path puts an object here and in exactly one of OrderedObjects or FixedObjects.
        /// The order here is the order objects were added, not the course order; MoveOrderedObject
        /// changes only OrderedObjects.
        /// </summary>
        public List<OBaseObject> OObjects = new List<OBaseObject>();
        public List<OBaseObject> OrderedObjects = new List<OBaseObject>();
        public List<OBaseObject> FixedObjects = new List<OBaseObject>();
        /// <summary>
        /// Needed by GetObject, as a fallback lookup, and by GetLength, for MapScale, so it must be
        /// non-null before either of them runs.
        /// </summary>
        public OPlannerData Parent;

        /// <summary>
        /// Exposes the full object list as the container's code objects, so fixed and ordered
        /// entries are treated alike there.
        /// </summary>
        public override List<OBaseObject> CodeObjects { get { return OObjects; } }
        public Course(OPlannerData newParent)
        {
            Name = "";
            Climb = 0;

            OObjects = new List<OBaseObject>();
            OrderedObjects = new List<OBaseObject>();
            FixedObjects = new List<OBaseObject>();
            Parent = newParent;
        }

        /// <summary>
        /// Builds a reference but does not add it to the course. A reference passed in is unwrapped
        /// first, so the new reference points at the underlying object rather than at another
        /// reference. Controls get an OCourseControl, other connectable objects get an
        /// OConnectableObjectRef, and anything else gets a plain OObjectRef.
        /// </summary>
        public OObjectRef GetObjectRef(OBaseObject target)
        {
            OBaseObject obj = target;
            if (target is OObjectRef)
            {
                obj = ((OObjectRef)target).TargetObject;
            }
            OObjectRef tmp;
            if (obj is OControl)
            {
                tmp = new OCourseControl(this);
            }
            else if (obj is IConnectableObject)
            {
                tmp = new OConnectableObjectRef(this);
            }
            else
            {
                tmp = new OObjectRef(this);
            }
            // The number comes from GetNextCodeNum keyed on the reference's runtime type, so each
            // reference class has its own numbering behind its prefix.
            tmp.ObjectCode = tmp.ObjectCodePrefix + Convert.ToString(GetNextCodeNum(tmp.GetType()));
            tmp.TargetObject = obj;

            return tmp;
        }

        /// <summary>
        /// Only an object that supplies ICourseObject with DefaultObjectType Ordered is appended to
        /// the sequence. Any other object, including one with no ICourseObject at all, goes to the
        /// fixed list.
        /// </summary>
        public void AddObject(OBaseObject obj)
        {
            ICourseObject courseObj = (ICourseObject)obj.GetObject(typeof(ICourseObject));
            if (courseObj != null)
            {
                if (courseObj.DefaultObjectType == CourseObjectType.Ordered)
                {
                    AddOrderedObject(obj);
                }
                else
                {
                    AddFixedObject(obj);
                }
            }
            else
            {
                AddFixedObject(obj);
            }
        }
        /// <summary>
        /// The list is chosen from the target's ICourseObject, not from the new reference's, so the
        /// reference lands wherever the target itself would go.
        /// </summary>
        public OObjectRef AddObjectRef(OBaseObject target)
        {
            OObjectRef objRef = GetObjectRef(target);
            ICourseObject courseObj = (ICourseObject)target.GetObject(typeof(ICourseObject));

            if (courseObj != null)
            {
                if (courseObj.DefaultObjectType == CourseObjectType.Ordered)
                {
                    AddOrderedObject(objRef);
                }
                else
                {
                    AddFixedObject(objRef);
                }
            }
            else
            {
                AddFixedObject(objRef);
            }
            return objRef;
        }
        public void AddFixedObject(OBaseObject obj)
        {
            OObjects.Add(obj);
            FixedObjects.Add(obj);
        }
        public void AddOrderedObject(OBaseObject obj)
        {
            InsertOrderedObject(OrderedObjects.Count, obj);
        }
        /// <summary>
        /// A pos from 0 to Count inserts, and Count appends. Any other value returns without
        /// touching either list, which keeps OObjects and OrderedObjects consistent.
        /// </summary>
        public void InsertOrderedObject(int pos, OBaseObject obj)
        {
            if (pos < 0 || pos > OrderedObjects.Count)
                return;

            OObjects.Add(obj);
            OrderedObjects.Insert(pos, obj);
        }
        /// <summary>
        /// No bounds check is made, so a bad index throws ArgumentOutOfRangeException. newPos is
        /// read against the list after the removal. For example, with [A,B,C], Move(0,2) removes A
        /// to get [B,C] and then inserts it at index 2, giving [B,C,A].
        /// </summary>
        public void MoveOrderedObject(int oldPos, int newPos)
        {
            OBaseObject tmp = OrderedObjects[oldPos];
            OrderedObjects.RemoveAt(oldPos);
            OrderedObjects.Insert(newPos, tmp);
        }
        /// <summary>
        /// Removes every entry for which MatchesObject(obj) is true, not just the first. Each match
        /// is also removed from whichever sub-list holds that same instance.
        /// </summary>
        public void RemoveObject(OBaseObject obj)
        {
            for (int i = 0; i < OObjects.Count; i++)
            {
                if (OObjects[i].MatchesObject(obj))
                {
                    OrderedObjects.Remove(OObjects[i]);
                    FixedObjects.Remove(OObjects[i]);
                    OObjects.RemoveAt(i);
                    // Steps back after RemoveAt so the element that moved into slot i is checked
                    // next rather than skipped.
                    i--;
                }
            }
        }

        #region OData_Methods
        public override string XmlTag { get { return "Course"; } }
        /// <summary>
        /// Copies the scalar fields and then clones each child with newCourse as its parent. Fixed
        /// children are cloned before ordered ones, so the clone's OObjects order is
        /// fixed-then-ordered, while OrderedObjects keeps its sequence.
        /// </summary>
        public override void PopulateClone(OCodeContainer clone)
        {
            base.PopulateClone(clone);

            Course newCourse = (Course)clone;

            newCourse.Name = Name;
            newCourse.Climb = Climb;
            newCourse.ExtraLength = ExtraLength;
            newCourse.TapesToFinish = TapesToFinish;

            for (int i = 0; i < FixedObjects.Count; i++)
            {
                OBaseObject newObj = FixedObjects[i].Clone(newCourse);
                newCourse.FixedObjects.Add(newObj);
                newCourse.OObjects.Add(newObj);
            }
            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                OBaseObject newObj = OrderedObjects[i].Clone(newCourse);
                newCourse.OrderedObjects.Add(newObj);
                newCourse.OObjects.Add(newObj);
            }
        }
        /// <summary>
        /// Returns a new course attached to newParent, filled by PopulateClone, so the copy can
        /// belong to a different planner data object.
        /// </summary>
        public Course Clone(OPlannerData newParent)
        {
            Course tmp = new Course(newParent);
            PopulateClone(tmp);
            return tmp;
        }

        /// <summary>
        /// The base element comes first, then the ordered and fixed sections, each left out when it
        /// is empty. Numbers are written with the invariant culture so the decimal separator does
        /// not depend on the machine's locale.
        /// </summary>
        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement node = base.GetXmlElement(doc);

            XmlElement section = doc.CreateElement("OrderedObjects");
            XmlElement element;
            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                element = OrderedObjects[i].GetXmlElement(doc);
                section.AppendChild(element);
            }
            if (section.ChildNodes.Count > 0)
            {
                node.AppendChild(section);
            }
            section = doc.CreateElement("FixedObjects");
            for (int i = 0; i < FixedObjects.Count; i++)
            {
                element = FixedObjects[i].GetXmlElement(doc);
                section.AppendChild(element);
            }
            if (section.ChildNodes.Count > 0)
            {
                node.AppendChild(section);
            }

            node.SetAttribute("Name", Name);
            // Climb and ExtraLength are left out at zero; Load then keeps the values a new Course
            // starts with.
            if (Climb != 0)
            {
                node.SetAttribute("Climb", Convert.ToString(Climb, CultureInfo.InvariantCulture));
            }
            if (ExtraLength != 0)
            {
                node.SetAttribute("ExtraLength", Convert.ToString(ExtraLength, CultureInfo.InvariantCulture));
            }
            if (TapesToFinish)
            {
                // Convert.ToString writes "True", which bool.TryParse in Load reads back because
                // it ignores case.
                node.SetAttribute("TapesToFinish", Convert.ToString(TapesToFinish));
            }
            return node;
        }

        /// <summary>
        /// Returns false before reading anything else when Name is missing or empty. Other
        /// attributes are optional, and a missing or unparsable value keeps the current one.
        /// Children are appended to the existing lists, not swapped in for them, so Load expects a
        /// fresh Course.
        /// </summary>
        public override bool Load(XmlNode node)
        {
            XmlAttribute tmp;
            //Name
            tmp = node.Attributes["Name"];
            if (tmp == null) { return false; }
            Name = node.Attributes["Name"].Value;
            if (Name == "") { return false; }
            //Climb
            tmp = node.Attributes["Climb"];
            double dtmp;
            if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp))
            {
                Climb = dtmp;
            }
            //ExtraLength
            tmp = node.Attributes["ExtraLength"];
            if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp))
            {
                ExtraLength = dtmp;
            }
            //TapesToFinish
            tmp = node.Attributes["TapesToFinish"];
            bool tmpBool;
            if (tmp != null && bool.TryParse(tmp.Value, out tmpBool))
            {
                TapesToFinish = tmpBool;
            }

            //Load child objects
            XmlNode section = node.SelectSingleNode("OrderedObjects");
            // The ordered section is read before the fixed one, so after a load OObjects lists
            // ordered entries first.
            LoadObjects(section, OrderedObjects);
            section = node.SelectSingleNode("FixedObjects");
            LoadObjects(section, FixedObjects);

            return true;
        }
        /// <summary>
        /// A null section adds nothing. Each child node's Name picks the class to build; other
        /// nodes, such as whitespace text nodes or tags not listed here, are skipped. An object
        /// whose own Load returns false is dropped, so a bad child never reaches either list.
        /// </summary>
        private void LoadObjects(XmlNode node, List<OBaseObject> targetList)
        {
            if (node == null)
            {
                return;
            }
            XmlNodeList nodeList = node.ChildNodes;
            for (int i = 0; i < nodeList.Count; i++)
            {
                OBaseObject obj = null;
                if (nodeList[i].Name == "OCourseControl")
                {
                    obj = new OCourseControl(this);
                }
                else if (nodeList[i].Name == "OTextDescription")
                {
                    obj = new OTextDescription(this);
                }
                else if (nodeList[i].Name == "OObjectRef")
                {
                    obj = new OObjectRef(this);
                }
                else if (nodeList[i].Name == "OConnectableObjectRef")
                {
                    obj = new OConnectableObjectRef(this);
                }
                else if (nodeList[i].Name == "OLine")
                {
                    obj = new OLine(this);
                }
                else if (nodeList[i].Name == "OTapedRoute")
                {
                    obj = new OTapedRoute(this);
                }
                else if (nodeList[i].Name == "OText")
                {
                    obj = new OText(this);
                }
                else if (nodeList[i].Name == "OInvisiblePoint")
                {
                    obj = new OInvisiblePoint(this);
                }
                // The object is added to both targetList and OObjects only after it loads, so the
                // invariant on OObjects holds for loaded courses too.
                if (obj != null && obj.Load(nodeList[i]))
                {
                    targetList.Add(obj);
                    OObjects.Add(obj);
                }
            }
        }
        #endregion
        #region Getters
        /// <summary>
        /// Matching uses MatchesObject over every object, so an entry that MatchesObject pairs with
        /// obj also counts as a hit.
        /// </summary>
        public bool Contains(OBaseObject obj)
        {
            for (int i = 0; i < OObjects.Count; i++)
            {
                if (OObjects[i].MatchesObject(obj))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Types the course itself does not supply are looked up on Parent, so shared data held by
        /// the planner can be reached through a course.
        /// </summary>
        public override OData GetObject(Type type)
        {
            // Override to also check data in parent OPlannerData.
            OData data = base.GetObject(type);
            if (data == null)
            {
                return Parent.GetObject(type);
            }
            else
            {
                return data;
            }
        }
        /// <summary>
        /// Returns the 1-based position of control among the OCourseControl entries in the
        /// sequence, matched by reference, or 0 if it is absent. For [Start, C1, Text, C2, Finish],
        /// C2 gives 2, because only entries whose runtime type is OCourseControl are counted.
        /// </summary>
        public int GetControlNum(OCourseControl control)
        {
            int controlNum = 0;
            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                if (OrderedObjects[i] is OCourseControl)
                {
                    controlNum++;
                }
                if (OrderedObjects[i] == control)
                {
                    return controlNum;
                }
            }
            return 0;
        }
        /// <summary>
        /// Collects every course-control entry whose target matches control's target, which means
        /// every visit to the same physical control. Only the first visit gets text; later visits
        /// return "", so the numbers appear once.
        /// </summary>
        public string GetNumberText(OCourseControl control)
        {
            List<OCourseControl> controlRefList = new List<OCourseControl>();

            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                // GetObject may return null for entries that are not course controls, and those
                // are skipped by the null test below.
                OCourseControl controlRef = (OCourseControl)(OrderedObjects[i].GetObject(typeof(OCourseControl)));
                if (controlRef != null && controlRef.MatchesObject(control.TargetObject))
                {
                    controlRefList.Add(controlRef);
                }
            }

            if (controlRefList.Count == 0)
            {
                return "";
            }
            // This is a reference comparison: the control passed in must be the first such entry
            // itself, not an equal copy.
            if (controlRefList[0] != control)
            {
                return "";
            }

            string text = "";
            int tmp;
            // Joins the visit numbers with commas. For example, a control visited as the 2nd and
            // 5th control gives "2,5".
            for (int i = 0; i < controlRefList.Count; i++)
            {
                tmp = GetControlNum(controlRefList[i]);
                // GetControlNum matches by reference, so an entry found through GetObject that is
                // not itself in the list gives 0. The whole text is then given up and "" is
                // returned.
                if (tmp == 0)
                {
                    return "";
                }
                if (text != "")
                {
                    text += ",";
                }
                text += tmp.ToString();
            }
            return text;
        }
        /// <summary>
        /// Returns the first connectable entry after obj in the sequence, skipping entries without
        /// IConnectableObject. It returns null when obj is not connectable, is not in
        /// OrderedObjects by reference, or has no connectable entry after it.
        /// </summary>
        public OBaseObject GetNextConnectableObject(OBaseObject obj)
        {
            if (obj.GetObject(typeof(IConnectableObject)) == null)
            {
                return null;
            }
            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                if (OrderedObjects[i] == obj)
                {
                    for (int j = i + 1; j < OrderedObjects.Count; j++)
                    {
                        if (OrderedObjects[j].GetObject(typeof(IConnectableObject)) != null)
                        {
                            return OrderedObjects[j];
                        }
                    }
                    return null;
                }
            }
            return null;
        }
        /// <summary>
        /// Remembers the last connectable entry seen before reaching obj and returns it. It returns
        /// null when obj is not connectable, is not in the list, or is the first connectable entry.
        /// </summary>
        public OBaseObject GetPreviousConnectableObject(OBaseObject obj)
        {
            if (obj.GetObject(typeof(IConnectableObject)) == null)
            {
                return null;
            }
            OBaseObject prevObj = null;
            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                if (OrderedObjects[i] == obj)
                {
                    return prevObj;
                }
                if (OrderedObjects[i].GetObject(typeof(IConnectableObject)) != null)
                {
                    prevObj = OrderedObjects[i];
                }
            }
            return null;
        }
        /// <summary>
        /// Searches the ordered sequence before the fixed list, so an ordered match wins when both
        /// lists hold one.
        /// </summary>
        public OBaseObject GetFirstMatch(OBaseObject obj)
        {
            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                if (OrderedObjects[i].MatchesObject(obj))
                {
                    return OrderedObjects[i];
                }
            }
            for (int i = 0; i < FixedObjects.Count; i++)
            {
                if (FixedObjects[i].MatchesObject(obj))
                {
                    return FixedObjects[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The result lists ordered matches in course order, then fixed matches; an empty list
        /// means nothing matched.
        /// </summary>
        public List<OBaseObject> GetMatches(OBaseObject obj)
        {
            List<OBaseObject> retList = new List<OBaseObject>();
            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                if (OrderedObjects[i].MatchesObject(obj))
                {
                    retList.Add(OrderedObjects[i]);
                }
            }
            for (int i = 0; i < FixedObjects.Count; i++)
            {
                if (FixedObjects[i].MatchesObject(obj))
                {
                    retList.Add(FixedObjects[i]);
                }
            }
            return retList;
        }
        /// <summary>
        /// The path between the first and last ordered entries plus ExtraLength, in kilometres,
        /// rounded to two decimals. For example, a 4321 m path with 200 m extra gives 4.52. With an
        /// empty sequence the range is 0 to -1, the loop does nothing, and only ExtraLength/1000
        /// remains.
        /// </summary>
        public double GetLength() // in km
        {
            return Math.Round((GetLength(0, OrderedObjects.Count - 1) + ExtraLength) / 1000, 2);
        }
        /// <summary>
        /// The range is inclusive and clamped to the list. Each connectable entry adds its own
        /// drawn length if it is an OLinearDrawingObject, plus the straight gap from the previous
        /// connectable entry. Entries that are not connectable are ignored and do not break the
        /// chain.
        /// </summary>
        private double GetLength(int start, int finish) // in m
        {
            if (finish > OrderedObjects.Count - 1)
            {
                finish = OrderedObjects.Count - 1;
            }
            if (start < 0)
            {
                start = 0;
            }
            double length = 0;
            IConnectableObject prevObj = null;
            IConnectableObject obj = null;
            OLinearDrawingObject prevDrawObj = null;
            OLinearDrawingObject drawObj = null;
            for (int i = start; i <= finish; i++)
            {
                obj = (IConnectableObject)(OrderedObjects[i].GetObject(typeof(IConnectableObject)));
                if (obj != null)
                {
                    drawObj = (OLinearDrawingObject)(obj.GetObject(typeof(OLinearDrawingObject)));
                    if (drawObj != null)
                    {
                        length += drawObj.GetLength();
                    }
                    if (prevObj != null)
                    {
                        prevDrawObj = (OLinearDrawingObject)(prevObj.GetObject(typeof(OLinearDrawingObject)));
                        Point p0, p1;
                        // A linear drawing is joined by its line targets and a point object by its
                        // centre. The .Value calls throw InvalidOperationException if a drawing
                        // has no target.
                        if (prevDrawObj == null){ p0 = prevObj.GetCentre();}
                        else {p0 = prevDrawObj.GetLineStartTarget().Value;}
                        if (drawObj == null){p1 = obj.GetCentre();}
                        else{ p1 = drawObj.GetLineEndTarget().Value;}
                        Vector diff = Point.Subtract(p1, p0);
                        length += diff.Length;
                    }
                    prevObj = obj;
                }
            }
            // 96 pixels per inch
            // Pixels to inches: divide pixels by 96
            // Inches to centimetres X 2.54
            // Centimetres to metres / 100
            return length / 96 * 2.54 / 100 * Parent.MapScale;
        }
        /// <summary>
        /// Waypoints are course controls, starts and finishes, and leg n runs from waypoint n-1 to
        /// waypoint n (0-based). For [Start, C1, C2, Finish], leg 1 is Start→C1 and leg 3 is
        /// C2→Finish. The range check uses only the number of course controls, so the legs are
        /// numbered 1 to controls+1.
        /// </summary>
        public double GetLegLength(int legNum)
        {
            int endIdx = -1;
            int lastIdx = -1;
            int controlNum = 0;
            int numControls = GetNumControls();
            if (legNum < 1 || legNum > numControls + 1)
            {
                return 0;
            }

            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                if (OrderedObjects[i] is OCourseControl ||
                   OrderedObjects[i].GetObject(typeof(OStart)) != null ||
                   OrderedObjects[i].GetObject(typeof(OFinish)) != null)
                {
                    if (controlNum == legNum - 1)
                    {
                        lastIdx = i;
                    }
                    if (controlNum == legNum)
                    {
                        endIdx = i;
                        break;
                    }
                    controlNum++;
                }
            }
            // Returns 0 when either end was not found, for example when leg controls+1 is asked
            // for but the sequence has no finish.
            if (lastIdx < 0 || endIdx < 0) 
            {
                return 0;
            }
            return GetLength(lastIdx, endIdx);
        }
        public int GetNumControls()
        {
            int controlNum = 0;
            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                if (OrderedObjects[i] is OCourseControl)
                {
                    controlNum++;
                }
            }
            return controlNum;
        }

        /// <summary>
        /// Finds the last finish, scanning from the end down to index 1, then the nearest course
        /// control before it. It returns the measured length between the two, rounded to whole
        /// metres. It returns 0 if either one is missing.
        /// </summary>
        public double GetDistanceToFinish()
        {
            double dist = 0;

            OFinish finish = null;
            int i;
            for (i = OrderedObjects.Count - 1; i > 0; i--)
            {
                finish = (OFinish)OrderedObjects[i].GetObject(typeof(OFinish));
                if (finish != null) { break; }
            }
            if (finish == null)
            {
                return dist;
            }
            int endPt = i;

            OCourseControl ctrl = null;
            // Starts one entry before the finish, so the finish itself is never taken as the
            // control.
            i--;
            for (; i >= 0; i--)
            {
                ctrl = (OCourseControl)OrderedObjects[i].GetObject(typeof(OCourseControl));
                if (ctrl != null) { break; }
            }
            if (ctrl == null)
            {
                return dist;
            }
            int startPt = (i);

            dist = Math.Round(this.GetLength(startPt, endPt));

            return dist;
        }

        // This method assumes that the Fixed region does not contain any Start objects
        public OStart GetStart()
        {
            // Returns the first entry in the sequence that supplies OStart. Only OrderedObjects is
            // searched.
            OStart start = null;
            for (int i = 0; i < OrderedObjects.Count; i++)
            {
                start = (OStart)OrderedObjects[i].GetObject(typeof(OStart));
                if (start != null) { return start; }
            }
            return null;
        }

        // This method assumes that the Fixed region does not contain any Finish objects
        public OFinish GetFinish()
        {
            // Scans backwards from the last entry to index 1, so the finish nearest the end wins;
            // index 0 is not examined.
            OFinish finish = null;
            for (int i = OrderedObjects.Count - 1; i > 0; i--)
            {
                finish = (OFinish)OrderedObjects[i].GetObject(typeof(OFinish));
                if (finish != null) { return finish; }
            }
            return null;
        }
        #endregion
    }// Course

    /// <summary>
    /// An ordered course item holding only free text. It takes part in code numbering, XML and
    /// cloning through the OBaseObject overrides below.
    /// </summary>
    public class OTextDescription : OBaseObject, ICodeObject, ITextDescription, IBaseObject, IOData, IRepresentable, ICourseObject
    {
        private string textDescription;
        public OTextDescription(OCodeContainer newParent)
            : base(newParent)
        {
        }
        public string TextDescription
        {
            get { return textDescription; }
            set { textDescription = value; }
        }
        /// <summary>
        /// Prefixed to the code number taken from the container when the object gets its code.
        /// </summary>
        public override string ObjectCodePrefix { get { return "TD"; } }
        #region OData_Methods
        public override string XmlTag { get { return "OTextDescription"; } }
        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            OTextDescription newObj = (OTextDescription)clone;
            newObj.TextDescription = TextDescription;
        }
        public override OBaseObject Clone(OCodeContainer newParent)
        {
            OTextDescription tmp = new OTextDescription(newParent);
            PopulateClone(tmp);
            return tmp;
        }
        /// <summary>
        /// The attribute is written only for non-empty text. When it is absent, Load leaves the
        /// current value, which is null for a new object.
        /// </summary>
        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement node = base.GetXmlElement(doc);

            //TextDescription
            if (TextDescription != null && TextDescription != "")
            {
                node.SetAttribute("TextDescription", TextDescription);
            }

            return node;
        }
        public override bool Load(XmlNode node)
        {
            // The base must succeed first. If it fails, the text attribute is not read and the
            // caller drops the object.
            if (base.Load(node) == false) { return false; }

            //TextDescription
            XmlAttribute tmp;
            tmp = node.Attributes["TextDescription"];
            if (tmp != null)
            {
                TextDescription = tmp.Value;
            }

            return true;
        }
        #endregion
        #region Getters
        /// <summary>
        /// Capped at 30 characters: longer text keeps its first 27 and adds "...". For example,
        /// "Text Description: " is 18 characters, and adding "Near the big boulder" gives 38, so
        /// the result is 27 characters plus the dots.
        /// </summary>
        public override object GetRepresentation()
        {
            string text = "Text Description";
            if (TextDescription != "" && TextDescription != null)
            {
                text += ": " + TextDescription;
            }
            if (text.Length > 30)
            {
                text = text.Substring(0, 27) + "...";
            }
            return text; 
        }
        #endregion
        #region CourseObject
        /// <summary>
        /// These three members make the description go into the ordered sequence when added through
        /// AddObject.
        /// </summary>
        public virtual bool IsFixedObject { get { return false; } }
        public virtual bool IsOrderedObject { get { return true; } }
        public virtual CourseObjectType DefaultObjectType { get { return CourseObjectType.Ordered; } }
        #endregion
    } // end class OTextDescription

    /// <summary>
    /// Stores a symbol code for each of columns 3 to 8 in an eight-slot array indexed by column-1.
    /// Slots 0 and 1 are never written, because columns 1 and 2 are rejected. Column 6 and
    /// featureSize clear each other, so at most one of them is set after the latest change.
    /// </summary>
    public class OSymbolTextDescription : OTextDescription, ISymbolTextDescription, 
        ITextDescription, ISymbolDescription, IBaseObject, IOData, IRepresentable
    {
        /// <summary>
        /// Size is a struct held in a field, so setting Width and Height on it in place, here and
        /// in PopulateClone, changes this object's value.
        /// </summary>
        Size featureSize;
        public Size GetFeatureSize() { return featureSize; }
        /// <summary>
        /// Setting explicit dimensions clears the column 6 code (index 5), since the two describe
        /// the same thing.
        /// </summary>
        public void SetFeatureSize(double x, double y) 
        { 
            featureSize.Width = x; featureSize.Height = y; 
            descriptionSymbolCodes[5] = null;
        }
        public override string ObjectCodePrefix { get { return "D"; } }
        bool autoGenerateText = false;
        public bool AutoGenerateText
        {
            get { return autoGenerateText; }
            set { autoGenerateText = value; }
        }
        string[] descriptionSymbolCodes;
        /// <summary>
        /// The array is allocated with eight slots so that column-1 indexing for columns 3 to 8
        /// stays in range.
        /// </summary>
        public OSymbolTextDescription(OCodeContainer newParent)
            : base(newParent)
        {
            descriptionSymbolCodes = new string[8];
            featureSize = new Size(0, 0);
        }
        /// <summary>
        /// Columns outside 3 to 8 are ignored quietly. Setting column 6 resets featureSize to 0×0.
        /// </summary>
        public void SetDescription(int column, string code)
        {
            if (column < 3 || column > 8) { return; }
            descriptionSymbolCodes[column - 1] = code;
            if (column == 6) //dimensions changed
            {
                featureSize.Width = 0;
                featureSize.Height = 0;
            }
        }
        /// <summary>
        /// Returns null for columns outside 3 to 8 and for columns never set.
        /// </summary>
        public string GetDescription(int column)
        {
            if (column < 3 || column > 8) { return null; }
            return descriptionSymbolCodes[column - 1];
        }
        /// <summary>
        /// FeatureSize is written only for non-zero dimensions, and the element is left out when
        /// both are zero. Each non-empty code is written with its 1-based column, which Load uses
        /// to put it back in the same slot.
        /// </summary>
        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement node = base.GetXmlElement(doc);

            // feature size
            XmlElement section = doc.CreateElement("FeatureSize");
            if (featureSize.Width != 0)
            {
                section.SetAttribute("X", featureSize.Width.ToString(CultureInfo.InvariantCulture));
            }
            if (featureSize.Height != 0)
            {
                section.SetAttribute("Y", featureSize.Height.ToString(CultureInfo.InvariantCulture));
            }
            if (section.Attributes.Count > 0)
            {
                node.AppendChild(section);
            }
            
            //Description symbols
            section = doc.CreateElement("DescriptionSymbols");
            XmlElement element;
            for (int i = 0; i < descriptionSymbolCodes.Length; i++)
            {
                if (descriptionSymbolCodes[i] != null && descriptionSymbolCodes[i] != "")
                {
                    element = doc.CreateElement("DescriptionSymbol");
                    element.SetAttribute("SymbolCode", descriptionSymbolCodes[i]);
                    element.SetAttribute("Column", Convert.ToString(i + 1));
                    section.AppendChild(element);
                }
            }
            if (section.ChildNodes.Count > 0)
            {
                node.AppendChild(section);
            }

            return node;
        }
        /// <summary>
        /// Codes whose Column is missing, not an integer or outside 3 to 8 are skipped. Codes are
        /// stored directly, so loading does not trigger the reset done by SetDescription or
        /// SetFeatureSize.
        /// </summary>
        public override bool Load(XmlNode node)
        {
            if (base.Load(node) == false) { return false; }

            XmlAttribute tmp;
            //DescriptionSymbols
            XmlNodeList nodeList = node.SelectNodes("DescriptionSymbols/DescriptionSymbol");
            int col;
            string tmpString;
            for (int i = 0; i < nodeList.Count; i++)
            {
                tmp = nodeList[i].Attributes["Column"];
                if (tmp != null && int.TryParse(tmp.Value, out col) && col >= 3 && col <= 8)
                {
                    tmp = nodeList[i].Attributes["SymbolCode"];
                    if (tmp != null)
                    {
                        tmpString = tmp.Value;
                        descriptionSymbolCodes[col - 1] = tmpString;
                    }
                }
            }
            // Read after the symbols. A missing X or Y keeps the 0 from the constructor.
            XmlNode section = node.SelectSingleNode("FeatureSize");
            if (section != null)
            {
                tmp = section.Attributes["X"];
                double dtmp;
                if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp))
                {
                    featureSize.Width = dtmp;
                }
                tmp = section.Attributes["Y"];
                if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp))
                {
                    featureSize.Height = dtmp;
                }
            }
            return true;
        }
        public override string XmlTag { get { return "OSymbolTextDescription"; } }
        public override OBaseObject Clone(OCodeContainer newParent)
        {
            OSymbolTextDescription tmp = new OSymbolTextDescription(newParent);
            PopulateClone(tmp);
            return tmp;
        }
        /// <summary>
        /// CopyTo fills the clone's own array, so later SetDescription calls on either object do
        /// not affect the other.
        /// </summary>
        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            OSymbolTextDescription newObj = (OSymbolTextDescription)clone;
            descriptionSymbolCodes.CopyTo(newObj.descriptionSymbolCodes, 0);
            newObj.TextDescription = TextDescription;
            newObj.featureSize.Width = featureSize.Width;
            newObj.featureSize.Height = featureSize.Height;
        }
    }

    /// <summary>
    /// Adds a map position to a symbol description. X and Y are written every time, even at 0,
    /// unlike the optional attributes of the base classes.
    /// </summary>
    public abstract class OMapDescriptionObject :
        OSymbolTextDescription, IMapObject, IBaseObject, IOData, IRepresentable
    {
        /// <summary>
        /// Only set to 0 here; Depth exposes it read-only.
        /// </summary>
        protected int depth;  // 0 will be closest to viewer

        public OMapDescriptionObject(OCodeContainer newParent)
            : base(newParent)
        {
            depth = 0;
            x = 0;
            y = 0;
        }
        public int Depth { get { return depth; } }
        double x;
        public double X
        {
            get { return x; }
            set { x = value; }
        }

        double y;
        public double Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// The centre is simply the stored position; IsCentred reports true.
        /// </summary>
        public Point GetCentre()
        {
            return new Point(X, Y);
        }
        public virtual bool IsCentred { get { return true; } }

        #region OData_Methods
        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement node = base.GetXmlElement(doc);
            //X
            node.SetAttribute("X", Convert.ToString(X, CultureInfo.InvariantCulture));
            //Y
            node.SetAttribute("Y", Convert.ToString(Y, CultureInfo.InvariantCulture));

            return node;
        }
        /// <summary>
        /// A missing or unparsable X or Y keeps the 0 set by the constructor.
        /// </summary>
        public override bool Load(XmlNode node)
        {
            if (base.Load(node) == false) { return false; }
            //X
            XmlAttribute tmp;
            tmp = node.Attributes["X"];
            double dtmp;
            if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp))
            {
                X = dtmp;
            }
            //Y
            tmp = node.Attributes["Y"];
            if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp))
            {
                Y = dtmp;
            }
            return true;
        }
        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            OMapDescriptionObject omdoc = (OMapDescriptionObject)clone;
            omdoc.X = X;
            omdoc.Y = Y;
        }
        #endregion
        /// <summary>
        /// Shows the object code instead of the description text built by OTextDescription.
        /// </summary>
        public override object GetRepresentation() { return ObjectCode; }
    }

    /// <summary>
    /// Adds an opacity from 0 to 100 to a positioned description.
    /// </summary>
    public abstract class OOpacityMapDescriptionObject : OMapDescriptionObject, IOpacityObject
    {
        public OOpacityMapDescriptionObject(OCodeContainer newParent)
            : base(newParent)
        {
            // Calls the virtual DefaultOpacity, so an override runs before the derived class's
            // constructor body and should not depend on fields set there.
            opacity = DefaultOpacity;
        }
        public virtual double DefaultOpacity { get { return 100; } }
        double opacity;
        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }
        #region OData_Methods
        /// <summary>
        /// Opacity is written only when it differs from DefaultOpacity. When the attribute is
        /// absent, Load keeps the default set by the constructor.
        /// </summary>
        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement node = base.GetXmlElement(doc);
            //Opacity
            if (opacity != DefaultOpacity)
            {
                node.SetAttribute("Opacity", Convert.ToString(Opacity, CultureInfo.InvariantCulture));
            }

            return node;
        }
        public override bool Load(XmlNode node)
        {
            if (base.Load(node) == false) { return false; }
            //Opacity
            XmlAttribute tmp;
            tmp = node.Attributes["Opacity"];
            double dtmp;
            // Values outside 0 to 100 are ignored, leaving the current opacity; the setter itself
            // does no range check.
            if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp) && dtmp >= 0 && dtmp <= 100)
            {
                Opacity = dtmp;
            }
            return true;
        }
        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            OOpacityMapDescriptionObject oompdo = (OOpacityMapDescriptionObject)clone;
            oompdo.Opacity = Opacity;
        }
        #endregion
    }

    /// <summary>
    /// Base for positioned map objects that derive straight from OBaseObject. X, Y and GetCentre
    /// are virtual here, so a subclass can move its position or centre logic elsewhere.
    /// </summary>
    public abstract class OMapObject : 
        OBaseObject, IMapObject, ICodeObject, IBaseObject, IOData, IRepresentable
    {
        /// <summary>
        /// Only set to 0 here; Depth exposes it read-only.
        /// </summary>
        protected int depth;  // 0 will be closest to viewer
        public OMapObject(OCodeContainer newParent)
            : base(newParent)
        {
            depth = 0;
            x = 0;
            y = 0;
        }
        public int Depth { get { return depth; } }
        double x;
        public virtual double X
        {
            get { return x; }
            set { x = value; }
        }

        double y;
        public virtual double Y
        {
            get { return y; }
            set { y = value; }
        }

        /// <summary>
        /// Reads through the virtual X and Y, so overrides of those properties change the centre
        /// too.
        /// </summary>
        public virtual Point GetCentre()
        {
            return new Point(X, Y);
        }
        public virtual bool IsCentred { get { return true; } }

        #region OData_Methods
        /// <summary>
        /// X and Y are written every time through the virtual properties, so a subclass override
        /// decides what is saved.
        /// </summary>
        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement node = base.GetXmlElement(doc);
            //X
            node.SetAttribute("X", Convert.ToString(X, CultureInfo.InvariantCulture));
            //Y
            node.SetAttribute("Y", Convert.ToString(Y, CultureInfo.InvariantCulture));

            return node;
        }
        /// <summary>
        /// Values go through the virtual setters, so overriding subclasses see loaded positions.
        /// </summary>
        public override bool Load(XmlNode node)
        {
            if (base.Load(node) == false) { return false; }
            //X
            XmlAttribute tmp;
            tmp = node.Attributes["X"];
            double dtmp;
            if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp))
            {
                X = dtmp;
            }
            //Y
            tmp = node.Attributes["Y"];
            if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp))
            {
                Y = dtmp;
            }

            return true;
        }
        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            OMapObject omo = (OMapObject)clone;
            omo.X = X;
            omo.Y = Y;
        }
        #endregion
        /// <summary>
        /// The object code serves as the display representation.
        /// </summary>
        public override object GetRepresentation() { return ObjectCode; }
    }

    /// <summary>
    /// Adds opacity to a map object, with the same rules as OOpacityMapDescriptionObject.
    /// </summary>
    public abstract class OOpacityMapObject : OMapObject, IOpacityObject
    {
        public OOpacityMapObject(OCodeContainer newParent)
            : base(newParent)
        {
            // The virtual DefaultOpacity runs before derived constructors, so overrides should not
            // rely on derived fields.
            opacity = DefaultOpacity;
        }
        public virtual double DefaultOpacity { get { return 100; } }
        double opacity;
        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }
        #region OData_Methods
        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement node = base.GetXmlElement(doc);
            //Opacity
            if (opacity != DefaultOpacity)
            {
                node.SetAttribute("Opacity", Convert.ToString(Opacity, CultureInfo.InvariantCulture));
            }

            return node;
        }
        public override bool Load(XmlNode node)
        {
            if (base.Load(node) == false) { return false; }
            //Opacity
            XmlAttribute tmp;
            tmp = node.Attributes["Opacity"];
            double dtmp;
            // Out-of-range or unparsable values keep the current opacity; the property setter
            // itself does not check the range.
            if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp) && dtmp >= 0 && dtmp <= 100)
            {
                Opacity = dtmp;
            }
            return true;
        }
        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            OOpacityMapObject oomo = (OOpacityMapObject)clone;
            oomo.Opacity = Opacity;
        }
        #endregion
    }

    /// <summary>
    /// Adds a rotation to an opacity map object, serialised only when non-zero.
    /// </summary>
    public abstract class ORotatableObject : OOpacityMapObject, IRotatableObject, IMapObject, IBaseObject, IOData, IRepresentable
    {
        public ORotatableObject(OCodeContainer newParent)
            : base(newParent)
        {
            rotation = 0;
        }
        double rotation;
        public double Rotation
        {
            get { return rotation; }
            set { rotation = value; }
        }
        /// <summary>
        /// Returns the same value as the Rotation property.
        /// </summary>
        public double GetRotation()
        {
            return rotation;
        }

        #region OData_Methods
        /// <summary>
        /// A rotation of 0 is left out, which matches the constructor's starting value on reload.
        /// </summary>
        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement node = base.GetXmlElement(doc);
            //Rotation
            if (rotation != 0)
            {
                node.SetAttribute("Rotation", Convert.ToString(rotation, CultureInfo.InvariantCulture));
            }

            return node;
        }
        /// <summary>
        /// Any parsable value is accepted as is, with no range check or wrapping, and it is
        /// assigned straight to the field.
        /// </summary>
        public override bool Load(XmlNode node)
        {
            if (base.Load(node) == false) { return false; }
            //Rotation
            XmlAttribute tmp;
            tmp = node.Attributes["Rotation"];
            double dtmp;
            if (tmp != null && OPlannerHelper.TryParseDouble(tmp.Value, out dtmp))
            {
                rotation = dtmp;
            }
            return true;
        }
        public override void PopulateClone(OBaseObject clone)
        {
            base.PopulateClone(clone);
            ORotatableObject oro = (ORotatableObject)clone;
            oro.Rotation = Rotation;
        }
        #endregion
    }
}
