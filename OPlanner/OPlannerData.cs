/*
 * Holds a whole planning document: map file path, display and print settings, the placed objects
 * (OObjects, which also serves as the coded collection), AllControls and Courses. Load and
 * AddObject give each OControl an OCourseControl wrapper in AllControls. LoadFromFile resets
 * everything through Clear, sets BasePath to the file name, then reads the root element.
 * WriteToFile sets BasePath the same way and serialises through GetXmlElement, which writes only
 * the settings that differ from defaults. RemoveObject updates OObjects, AllControls and every
 * course together. Clone builds a copy by cloning each object into the new instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using OcadMapLibrary;
using System.Xml;
using System.Windows;
using System.Printing;

namespace OPlanner
{
    public class OPlannerData : OCodeContainer
    {
        #region Clone

        /// <summary>
        /// Copies the settings first, then clones OObjects, AllControls and Courses in that order,
        /// giving each clone newData as its parent. This is the same order Load uses.
        /// </summary>
        public override void PopulateClone(OCodeContainer clone)
        {
            base.PopulateClone(clone);
            // Throws InvalidCastException if clone is not an OPlannerData.
            OPlannerData newData = (OPlannerData)clone;
            newData.MapFileAbsolute = this.MapFileAbsolute;
            newData.CanvasSize = new Size(this.CanvasSize.Width, this.CanvasSize.Height);
            newData.ActualCanvasSize = this.ActualCanvasSize;
            newData.CanvasSizeMode = this.CanvasSizeMode;
            newData.ControlColour = this.ControlColour;
            newData.controlSize = this.controlSize;
            newData.LineWidth = this.LineWidth;
            newData.MapScale = this.MapScale;
            newData.ScaleMapBy = this.ScaleMapBy;
            newData.numberOffsetDistance = this.numberOffsetDistance;
            newData.numberSize = this.numberSize;
            newData.DescriptionSize = this.DescriptionSize;
            newData.CoursesPrintXOffset = CoursesPrintXOffset;
            newData.CoursesPrintYOffset = CoursesPrintYOffset;
            newData.CoursesPageMediaSize = CoursesPageMediaSize;
            newData.CoursesPageOrientation = CoursesPageOrientation;
            newData.DescriptionsPageMediaSize = DescriptionsPageMediaSize;
            newData.DescriptionsPageOrientation = DescriptionsPageOrientation;
            newData.BasePath = this.BasePath;
            // Loads from this MapInfo into the clone's own MapInfo, which the clone's constructor
            // created through Clear.
            newData.MapInfo.Load(this.MapInfo);


            for (int i = 0; i < OObjects.Count; i++)
            {
                newData.OObjects.Add(OObjects[i].Clone(newData));
            }

            for (int i = 0; i < AllControls.Count; i++)
            {
                newData.AllControls.Add((OCourseControl)AllControls[i].Clone(newData));
            }

            for (int i = 0; i < Courses.Count; i++)
            {
                newData.Courses.Add(Courses[i].Clone(newData));
            }


        }

        /// <summary>
        /// The new instance starts from Clear's defaults with empty lists, so PopulateClone only
        /// adds to it.
        /// </summary>
        public OPlannerData Clone() {
            OPlannerData cln = new OPlannerData();
            this.PopulateClone(cln);
            return cln;
        }

        #endregion
        #region members

        /// <summary>
        /// Every placed object, controls included. This list is also CodeObjects, so code
        /// generation and duplicate-code checks search it.
        /// </summary>
        public List<OBaseObject> OObjects;
        public List<Course> Courses;
        public string MapFileAbsolute, BasePath;
        /// <summary>
        /// OCourseControl wrappers. The ones that Load and AddObject create point at an OControl
        /// and are numbered from 0 by GetNextAllControlNum, separately from the codes in OObjects.
        /// </summary>
        public List<OCourseControl> AllControls;
        public AutoManual CanvasSizeMode;
        public Size ActualCanvasSize;  // this is the actual canvas size when auto
        public Size CanvasSize;    //this is the manually defined canvas size
        double numberOffsetDistance, numberSize, controlSize, descriptionSize, lineWidth;
        public string ControlColour;
        public double MapScale, ScaleMapBy, CoursesPrintXOffset, CoursesPrintYOffset;
        /// <summary>
        /// Null means no page setting; these values are written and read only when set.
        /// </summary>
        public PageMediaSizeName? CoursesPageMediaSize, DescriptionsPageMediaSize;
        public PageOrientation? CoursesPageOrientation, DescriptionsPageOrientation;
        
        
        MapInfo mapInfo;
        
        public override List<OBaseObject> CodeObjects
        {
            get { return OObjects; }
        }

        /// <summary>
        /// Recomputed on each read from BasePath, which holds the document's file name after
        /// WriteToFile or LoadFromFile.
        /// </summary>
        public string MapFileRelative
        {
            get { return OPlannerHelper.GetRelativePath(BasePath, MapFileAbsolute); }

        }

        public double NumberOffsetDistance
        {
            get { return numberOffsetDistance; }
            set { numberOffsetDistance = value; }
        }

        public double NumberSize
        {
            get { return numberSize; }
            set { numberSize = value; }
        }

        public double ControlSize
        {
            get { return controlSize; }
            set { controlSize = value; }

        }

        public double DescriptionSize
        {
            get { return descriptionSize; }
            set { descriptionSize = value; }
        }

        public double LineWidth
        {
            get { return lineWidth; }
            set { lineWidth = value; }
        }

        #endregion

        #region read/write to file

        public MapInfo MapInfo
        {
            get { return mapInfo; }
        }

        /// <summary>
        /// The lists must exist before Clear runs, because Clear empties them.
        /// </summary>
        public OPlannerData()
        {
            Courses = new List<Course>();
            OObjects = new List<OBaseObject>();
            AllControls = new List<OCourseControl>();
            Clear();

        }

        #region IData

        public override string XmlTag
        {
            get { return "OPlannerData"; }
        }



        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            //return root element
            XmlElement rootNode = base.GetXmlElement(doc);

            //store the file name of the map
            if (this.MapFileAbsolute != "" && this.MapFileAbsolute != null)
            {
                // Stores the map path relative to BasePath; Load turns it back into an absolute
                // path against the BasePath in effect at that time.
                XmlElement fileNode = doc.CreateElement("Map");
                fileNode.SetAttribute("FileName", MapFileRelative);
                rootNode.AppendChild(fileNode);
            }

            // Settings holds only values that differ from OPlannerDefaults, 100 for ScaleMapBy or
            // 0 for the print offsets, so Load keeps Clear's defaults for anything absent. Numbers
            // use the invariant culture, so 1.5 is written as "1.5" whatever the system locale.
            // ActualCanvasSize is not written.
            XmlElement settingsNode = doc.CreateElement("Settings");

            // Auto is written by leaving the attribute out; Load treats any value other than
            // "Manual" as Auto.
            if (CanvasSizeMode == AutoManual.Manual)
            {
                settingsNode.SetAttribute("CanvasSizeMode", "Manual");
            }

            // In Manual mode both dimensions are written even when they equal the default, so the
            // saved size is explicit.
            if (CanvasSize.Width != OPlannerDefaults.DefaultCanvasSize.Width || CanvasSizeMode == AutoManual.Manual)
                settingsNode.SetAttribute("CanvasWidth", Convert.ToString(CanvasSize.Width, CultureInfo.InvariantCulture));

            if (CanvasSize.Height != OPlannerDefaults.DefaultCanvasSize.Height || CanvasSizeMode == AutoManual.Manual)
                settingsNode.SetAttribute("CanvasHeight", Convert.ToString(CanvasSize.Height, CultureInfo.InvariantCulture));

            if (MapScale != OPlannerDefaults.MapScale)
                settingsNode.SetAttribute("MapScale", Convert.ToString(MapScale, CultureInfo.InvariantCulture));

            if (ScaleMapBy != 100) {
                settingsNode.SetAttribute("ScaleMapBy", Convert.ToString(ScaleMapBy, CultureInfo.InvariantCulture));

            }


            if (NumberOffsetDistance != OPlannerDefaults.NumberOffsetDistance)
                settingsNode.SetAttribute("NumberOffsetDistance", Convert.ToString(NumberOffsetDistance, CultureInfo.InvariantCulture));

            if (NumberSize != OPlannerDefaults.NumberSize)
                settingsNode.SetAttribute("NumberSize", Convert.ToString(NumberSize, CultureInfo.InvariantCulture));

            if (ControlSize != OPlannerDefaults.ControlSize)
                settingsNode.SetAttribute("ControlSize", Convert.ToString(ControlSize, CultureInfo.InvariantCulture));

            if (ControlColour != OPlannerDefaults.ControlColour)
            {
                settingsNode.SetAttribute("ControlColour", Convert.ToString(ControlColour));
            }

            if (DescriptionSize != OPlannerDefaults.DescriptionSize)
                settingsNode.SetAttribute("DescriptionSize", Convert.ToString(DescriptionSize, CultureInfo.InvariantCulture));

            if (LineWidth != OPlannerDefaults.LineWidth)
                settingsNode.SetAttribute("LineWidth", Convert.ToString(LineWidth, CultureInfo.InvariantCulture));

            if (CoursesPrintXOffset != 0) {
                settingsNode.SetAttribute("CoursesPrintXOffset", Convert.ToString(CoursesPrintXOffset, CultureInfo.InvariantCulture));
            }

            if (CoursesPrintYOffset != 0)
            {
                settingsNode.SetAttribute("CoursesPrintYOffset", Convert.ToString(CoursesPrintYOffset, CultureInfo.InvariantCulture));
            }

            if (CoursesPageMediaSize != null)
            {
                // Written as the enum member name, the form Load checks with Enum.IsDefined.
                settingsNode.SetAttribute("CoursesPageMediaSize", CoursesPageMediaSize.ToString());
            }

            if (CoursesPageOrientation != null)
            {
                settingsNode.SetAttribute("CoursesPageOrientation", CoursesPageOrientation.ToString());
            }


            if (DescriptionsPageMediaSize != null)
            {
                settingsNode.SetAttribute("DescriptionsPageMediaSize", DescriptionsPageMediaSize.ToString());
            }

            if (DescriptionsPageOrientation != null)
            {
                settingsNode.SetAttribute("DescriptionsPageOrientation", DescriptionsPageOrientation.ToString());
            }                      

            // A document with all settings at their defaults gets no Settings element at all.
            if (settingsNode.Attributes.Count > 0)
                rootNode.AppendChild(settingsNode);

            //the OObjects node
            XmlElement objectsNode = doc.CreateElement("OObjects");
            // Each object writes its own element, and Load chooses the class to create from that
            // element's name.
            for (int i = 0; i < this.OObjects.Count; i++)
            {
                XmlElement objNode = OObjects[i].GetXmlElement(doc);
                objectsNode.AppendChild(objNode);
            }
            rootNode.AppendChild(objectsNode);

            //the AllControls node
            objectsNode = doc.CreateElement("AllControls");
            for (int i = 0; i < this.AllControls.Count; i++)
            {
                XmlElement objNode = AllControls[i].GetXmlElement(doc);
                objectsNode.AppendChild(objNode);
            }
            rootNode.AppendChild(objectsNode);

            //the Courses node
            objectsNode = doc.CreateElement("Courses");
            for (int i = 0; i < this.Courses.Count; i++)
            {
                XmlElement objNode = Courses[i].GetXmlElement(doc);
                objectsNode.AppendChild(objNode);
            }
            rootNode.AppendChild(objectsNode);
            return rootNode;
        }

        /// <summary>
        /// Reads into the current state without clearing it first, which is why LoadFromFile calls
        /// Clear beforehand. Every setting is optional, and a missing or unparsable value keeps its
        /// current value. Always returns true.
        /// </summary>
        public override bool Load(XmlNode node)
        {
            XmlAttribute valueAttribute;

            //try to find a node for the map currently used
            XmlNode fileNode = node.SelectSingleNode("Map");
            if (fileNode != null)
            {
                // BasePath must already hold the document's file name, since the stored name is
                // relative to it. An empty FileName leaves MapFileAbsolute as it was.
                valueAttribute = fileNode.Attributes["FileName"];
                if (valueAttribute != null)
                    if (valueAttribute.Value != "")
                        MapFileAbsolute = OPlannerHelper.GetAbsolutePath(BasePath, valueAttribute.Value);

            }

            XmlNode settingsNode = node.SelectSingleNode("Settings");

            if (settingsNode != null)
            {

                valueAttribute = settingsNode.Attributes["CanvasSizeMode"];
                if (valueAttribute != null)
                {
                    if (valueAttribute.Value == "Manual")
                    {
                        CanvasSizeMode = AutoManual.Manual;
                    }
                    else
                    {
                        CanvasSizeMode = AutoManual.Auto;
                    }
                }

                valueAttribute = settingsNode.Attributes["CanvasWidth"];
                double d;
                if (valueAttribute != null)
                {
                    // CanvasSize is a field rather than a property, so its Width and Height can be
                    // assigned in place.
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                        CanvasSize.Width = d;
                }


                valueAttribute = settingsNode.Attributes["CanvasHeight"];
                if (valueAttribute != null)
                {
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                        CanvasSize.Height = d;
                }


                valueAttribute = settingsNode.Attributes["MapScale"];
                if (valueAttribute != null)
                {
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                        MapScale = d;
                }

                valueAttribute = settingsNode.Attributes["ScaleMapBy"];
                if (valueAttribute != null)
                {
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                    {
                        ScaleMapBy = d;
                        // A zero or negative factor falls back to 100, the value Clear sets.
                        if (ScaleMapBy <= 0) ScaleMapBy = 100;
                    }
                }



                valueAttribute = settingsNode.Attributes["NumberOffsetDistance"];
                if (valueAttribute != null)
                {
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                        NumberOffsetDistance = d;
                }

                valueAttribute = settingsNode.Attributes["NumberSize"];
                if (valueAttribute != null)
                {
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                        NumberSize = d;
                }

                valueAttribute = settingsNode.Attributes["ControlSize"];
                if (valueAttribute != null)
                {
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                        ControlSize = d;
                }

                valueAttribute = settingsNode.Attributes["ControlColour"];
                if (valueAttribute != null)
                {

                    // ColorConverter only validates the text, and the string itself is stored as
                    // written. A value it rejects sets the default colour rather than keeping the
                    // current one.
                    try
                    {
                        System.Windows.Media.ColorConverter.ConvertFromString(valueAttribute.Value);
                        ControlColour = valueAttribute.Value;
                    }
                    catch (Exception)
                    {
                        ControlColour = OPlannerDefaults.ControlColour;

                    }

                }

                valueAttribute = settingsNode.Attributes["DescriptionSize"];
                if (valueAttribute != null)
                {
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                        DescriptionSize = d;
                }

                valueAttribute = settingsNode.Attributes["LineWidth"];
                if (valueAttribute != null)
                {
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                        LineWidth = d;
                }

                valueAttribute = settingsNode.Attributes["CoursesPrintXOffset"];
                if (valueAttribute != null)
                {
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                        CoursesPrintXOffset = d;
                }

                valueAttribute = settingsNode.Attributes["CoursesPrintYOffset"];
                if (valueAttribute != null)
                {
                    if (OPlannerHelper.TryParseDouble(valueAttribute.Value, out d))
                        CoursesPrintYOffset = d;
                }

                valueAttribute = settingsNode.Attributes["CoursesPageMediaSize"];
                if (valueAttribute != null)
                {
                    // Enum.IsDefined with a string matches member names exactly and
                    // case-sensitively. Numeric strings or other casing are therefore ignored, and
                    // Enum.Parse only ever sees a valid name.
                    if (Enum.IsDefined(typeof(PageMediaSizeName), valueAttribute.Value))
                        CoursesPageMediaSize = (PageMediaSizeName)Enum.Parse(typeof(PageMediaSizeName), valueAttribute.Value);
                }

                valueAttribute = settingsNode.Attributes["CoursesPageOrientation"];
                if (valueAttribute != null)
                {
                    if (Enum.IsDefined(typeof(PageOrientation), valueAttribute.Value))
                        CoursesPageOrientation = (PageOrientation)Enum.Parse(typeof(PageOrientation), valueAttribute.Value);
                }

                valueAttribute = settingsNode.Attributes["DescriptionsPageMediaSize"];
                if (valueAttribute != null)
                {
                    if (Enum.IsDefined(typeof(PageMediaSizeName), valueAttribute.Value))
                        DescriptionsPageMediaSize = (PageMediaSizeName)Enum.Parse(typeof(PageMediaSizeName), valueAttribute.Value);
                }

                valueAttribute = settingsNode.Attributes["DescriptionsPageOrientation"];
                if (valueAttribute != null)
                {
                    if (Enum.IsDefined(typeof(PageOrientation), valueAttribute.Value))
                        DescriptionsPageOrientation = (PageOrientation)Enum.Parse(typeof(PageOrientation), valueAttribute.Value);
                }




            }

            //load the OObjects from the file
            XmlNodeList objectNodes = node.SelectNodes("OObjects/*");
            // The element name chooses the class, and unknown names are skipped. Objects whose
            // Load returns false are also skipped, such as one repeating an ObjectCode.
            for (int i = 0; i < objectNodes.Count; i++)
            {
                OBaseObject newObj = null;
                if (objectNodes[i].Name == "OControl") newObj = new OControl(this);
                else if (objectNodes[i].Name == "OStart") newObj = new OStart(this);
                else if (objectNodes[i].Name == "OFinish") newObj = new OFinish(this);
                else if (objectNodes[i].Name == "OCrossingPoint") newObj = new OCrossingPoint(this);
                else if (objectNodes[i].Name == "OTransparentArea") newObj = new OTransparentArea(this);
                else if (objectNodes[i].Name == "OCourseDescriptions") newObj = new OCourseDescriptions(this);
                else if (objectNodes[i].Name == "OTapedRoute") newObj = new OTapedRoute(this);
                else if (objectNodes[i].Name == "OText") newObj = new OText(this);
                else if (objectNodes[i].Name == "ODrinksPoint") newObj = new ODrinksPoint(this);
                else if (objectNodes[i].Name == "OOOBCross") newObj = new OOOBCross(this);
                else if (objectNodes[i].Name == "OOOBArea") newObj = new OOOBArea(this);
                else if (objectNodes[i].Name == "OAreaBlock") newObj = new OAreaBlock(this);
                else if (objectNodes[i].Name == "OFirstAidPoint") newObj = new OFirstAidPoint(this);
                else if (objectNodes[i].Name == "OUncrossableBoundary") newObj = new OUncrossableBoundary(this);

                if (newObj != null)
                    if (newObj.Load(objectNodes[i]))
                        this.OObjects.Add(newObj);
            }

            //load the AllControls from the file
            objectNodes = node.SelectNodes("AllControls/OCourseControl");
            // Only OCourseControl children of AllControls are read.
            for (int i = 0; i < objectNodes.Count; i++)
            {
                OCourseControl newObj = null;
                newObj = new OCourseControl(this);

                if (newObj != null)
                    if (newObj.Load(objectNodes[i]))
                        AllControls.Add(newObj);
            }

            // Any OControl left without a matching AllControls entry, for example because the file
            // has no AllControls section, gets a new wrapper. Its code is the wrapper prefix plus
            // the lowest number, from 0, that no entry uses yet.
            for (int i = 0; i < OObjects.Count; i++)
            {
                if (OObjects[i] is OControl)
                {
                    if (!AllControlsContains((OControl)OObjects[i]))
                    {

                       OCourseControl newControlTarget = new OCourseControl(this);
                       newControlTarget.TargetObject =  OObjects[i];
                       newControlTarget.ObjectCode = newControlTarget.ObjectCodePrefix + Convert.ToString(GetNextAllControlNum());
                       AllControls.Add(newControlTarget);
                    }

                }
            }


            // Courses are read last, after both object lists are complete.
            objectNodes = node.SelectNodes("Courses/Course");
            for (int i = 0; i < objectNodes.Count; i++)
            {
                Course newCourse = new Course(this);
                if (newCourse.Load(objectNodes[i]))
                    this.Courses.Add(newCourse);
            }

            return true;

        }



        #endregion
        #endregion
        #region Modify contents

        /// <summary>
        /// Delegates to each entry's MatchesObject, so what counts as contained depends on
        /// OCourseControl's own matching.
        /// </summary>
        public bool AllControlsContains(OBaseObject obj)
        {
            for (int i = 0; i < AllControls.Count; i++)
            {
                if (AllControls[i].MatchesObject(obj))
                    return true;

            }
            return false;
        }

        /// <summary>
        /// Returns the lowest number from 0 that no entry uses: entries coded prefix+0 and prefix+2
        /// give 1. Each entry is compared using its own prefix, and the scan restarts after every
        /// increment.
        /// </summary>
        int GetNextAllControlNum()
        {
            int nextCode = 0;
            bool unique = false;
            while (!unique)
            {
                unique = true;
                foreach (OBaseObject controlObject in this.AllControls)
                {
                    if (controlObject.ObjectCode == (controlObject.ObjectCodePrefix) + Convert.ToString(nextCode))
                    {
                        nextCode++;
                        unique = false;
                        break;
                    }
                }
            }

            return nextCode;
        }

        /// <summary>
        /// Gives every OControl in OObjects a bare number with no prefix, in list order: minNum 1
        /// with three controls gives "1", "2", "3". Other object types and AllControls codes are
        /// left unchanged.
        /// </summary>
        public void TotallyRenumberControls(int minNum)
        {
            int nextCodeNum = minNum;
            //create unique codes for all controls
            foreach (OBaseObject oo in this.OObjects)
            {
                OControl control = oo as OControl;
                if (control != null)
                {
                    control.ObjectCode = Convert.ToString(nextCodeNum);
                    nextCodeNum++;
                }
            }
        }

        /// <summary>
        /// shift is the lowest number that GetMinExistingCode finds minus minNum. Codes 31 and 35
        /// with minNum 100 give a shift of -69 and become 100 and 104. Codes that int.TryParse
        /// rejects, such as ones with a prefix, keep their value.
        /// </summary>
        public void ShiftControlCodes(int minNum)
        {
            int minExisting = GetMinExistingCode(typeof(OControl));
            int shift;

            shift = minExisting - minNum;

            foreach (OBaseObject oo in this.OObjects)
            {
                OControl control = oo as OControl;
                int codeNum;

                if (control != null)
                {
                    if (int.TryParse(control.ObjectCode, out codeNum))
                    {
                        control.ObjectCode = Convert.ToString(codeNum - shift);
                    }
                }
            }
        }

        /// <summary>
        /// Assigns no code to oObject itself. An OControl also gets an AllControls wrapper,
        /// numbered the same way as the wrappers Load creates.
        /// </summary>
        public void AddObject(OBaseObject oObject)
        {
            OObjects.Add(oObject);
            if (oObject is OControl)
            {
                OCourseControl newControlTarget = new OCourseControl(this);
                newControlTarget.TargetObject = oObject;
                newControlTarget.ObjectCode = newControlTarget.ObjectCodePrefix + Convert.ToString(GetNextAllControlNum());
                AllControls.Add(newControlTarget);
            }

        }


        /// <summary>
        /// Removes every match from OObjects and AllControls, not just the first. The i-- makes the
        /// loop re-check the index that the next element has moved into. Each course then removes
        /// the object from itself.
        /// </summary>
        public void RemoveObject(OBaseObject oObject)
        {
            for (int i = 0; i < OObjects.Count; i++)
            {
                if (OObjects[i].MatchesObject(oObject))
                {
                    OObjects.RemoveAt(i);
                    i--;
                }
            }
            for (int i = 0; i < AllControls.Count; i++)
            {
                if (AllControls[i].MatchesObject(oObject))
                {
                    AllControls.RemoveAt(i);
                    i--;
                }
            }

            for (int i = 0; i < Courses.Count; i++)
            {
                Courses[i].RemoveObject(oObject);
            }
        }

        public void RemoveObjects(List<OBaseObject> objects) {
            for (int i = 0; i < objects.Count; i++) {
                RemoveObject(objects[i]);
            }
        }

        /// <summary>
        /// When the object exposes an IObjectRef through GetObject, its target is passed to
        /// RemoveObject instead, so whatever matches that target is removed. Otherwise the object
        /// itself is removed.
        /// </summary>
        public void RemoveObjectFully(OBaseObject oObject) {
            IObjectRef rf = (IObjectRef)oObject.GetObject(typeof(IObjectRef));
            if (rf != null) {
                RemoveObject(rf.TargetObject);
            } else RemoveObject(oObject);
        }

        public void RemoveObjectsFully(List<OBaseObject> objects) {
            for (int i = 0; i < objects.Count; i++) {
                RemoveObjectFully(objects[i]);
            }
        }

        #endregion

   #region read/write to file
        /// <summary>
        /// BasePath is set first because GetXmlElement stores the map path relative to it.
        /// </summary>
        public void WriteToFile(string fileName) {
            this.BasePath = fileName;

            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);
            doc.AppendChild(xmldecl);
            doc.AppendChild(GetXmlElement(doc));
            doc.Save(fileName);
        }

        /// <summary>
        /// Resets to an empty document with default settings and a new MapInfo. ActualCanvasSize
        /// starts equal to the default canvas size.
        /// </summary>
        void Clear()
        {
            this.AllControls.Clear();
            this.Courses.Clear();
            this.OObjects.Clear();
            this.MapFileAbsolute = "";
            this.BasePath = "";
            this.CanvasSizeMode = AutoManual.Auto;
            this.CanvasSize = OPlannerDefaults.DefaultCanvasSize;
            this.ActualCanvasSize = this.CanvasSize;
            this.MapScale = OPlannerDefaults.MapScale;
            this.ScaleMapBy = 100;
            this.ControlSize = OPlannerDefaults.ControlSize;
            this.NumberSize = OPlannerDefaults.NumberSize;
            this.ControlColour = OPlannerDefaults.ControlColour;
            this.NumberOffsetDistance = OPlannerDefaults.NumberOffsetDistance;
            this.DescriptionSize = OPlannerDefaults.DescriptionSize;
            this.LineWidth = OPlannerDefaults.LineWidth;
            this.CoursesPrintXOffset = 0;
            this.CoursesPrintYOffset = 0;
            CoursesPageMediaSize = null;
            CoursesPageOrientation = null;
            DescriptionsPageMediaSize = null;
            DescriptionsPageOrientation = null;


            mapInfo = new MapInfo();
        }

        /// <summary>
        /// Returns false only when the file cannot be read or parsed as XML. A document without an
        /// OPlannerData root still returns true and leaves the cleared defaults. BasePath is set
        /// before Load so the relative map path resolves against this file.
        /// </summary>
        public bool LoadFromFile(string fileName)
        {
            this.Clear();
            this.BasePath = fileName;

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(fileName);
            }
            catch (Exception) {
                return false;
            }

            XmlNode rootNode = doc.SelectSingleNode(this.XmlTag);
            if (rootNode != null)
                this.Load(rootNode);
            return true;
        }

        #endregion

        #region Miscellaneous

        /// <summary>
        /// Exact, case-sensitive match on the course name; returns the first such course, or null.
        /// </summary>
        public Course GetCourseByName(string name)
        {
            for (int i = 0; i < Courses.Count; i++)
            {
                if (Courses[i].Name == name) return Courses[i];
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive. The name "all controls" always reports true, in any casing, even when
        /// no course has it.
        /// </summary>
        public bool CourseExists(string name)
        {
            if (name.ToLower() == "all controls") return true;
            for (int i = 0; i < Courses.Count; i++)
            {
                if (Courses[i].Name.ToLower() == name.ToLower()) return true;
            }
            return false;
        }

        /// <summary>
        /// An OControl counts as unused when no course's Contains reports it; other object types
        /// are never returned.
        /// </summary>
        public List<OBaseObject> GetUnusedControls()
        {
            List<OBaseObject> unused = new List<OBaseObject>();
            for (int i = 0; i < OObjects.Count; i++)
            {
                if (OObjects[i] is OControl)
                {
                    bool used = false;
                    for (int j = 0; j < this.Courses.Count; j++)
                    {
                        if (Courses[j].Contains(OObjects[i]))
                        {
                            used = true;
                            break;
                        }
                    }
                    if (!used) unused.Add(OObjects[i]);
                }
            }
            return unused;
        }
        #endregion
    }
}
