/*
 * Base for objects held by an OCodeContainer. It keeps a fixed parent reference and a string code,
 * and writes that code as an XML attribute. When loading, it rejects a code that the parent
 * already holds. It also finds the course and the planner data by asking the parent's GetObject.
 */
using OcadMapLibrary;
using System.Xml;

namespace OPlanner
{
    public abstract class OBaseObject : OData, IBaseObject, IOData, IRepresentable
    {
        #region Reference to parent
        OCodeContainer parent;

        public OBaseObject(OCodeContainer newParent)
        {
            parent = newParent;
        }

        public OCodeContainer Parent
        {
            get { return parent; }
        }
        #endregion 

        #region object code stuff

        /// <summary>
        /// Default identity is reference equality, and subclasses can override it. OPlannerData
        /// uses this method to decide what RemoveObject and AllControlsContains match.
        /// </summary>
        public virtual bool MatchesObject(OBaseObject obj) {
            if (obj == this) return true;
            return false;
        }

        public abstract string ObjectCodePrefix
        {
            get;
        }

        string objectCode;
        public string ObjectCode
        {
            get { return objectCode; }
            set { objectCode = value; }
        }

        #endregion
        #region read/write data to file

        public override XmlElement GetXmlElement(XmlDocument doc)
        {
            XmlElement objNode = base.GetXmlElement(doc);
            objNode.SetAttribute("ObjectCode", ObjectCode);
            return objNode;
        }

        /// <summary>
        /// Returns false, leaving the code unset, when the ObjectCode attribute is missing, empty,
        /// or already used by an object in the parent's CodeObjects. OPlannerData.Load does not add
        /// an object whose Load returns false, so a repeated code keeps only its first holder.
        /// </summary>
        public override bool Load(XmlNode node)
        {
            XmlAttribute codeAttr = node.Attributes["ObjectCode"];

            if (codeAttr == null) return false;
            if (codeAttr.Value == "") return false;
            if (parent.GetObjectByCode(codeAttr.Value) != null) return false;
            ObjectCode = codeAttr.Value;
            
            return true;
        }

        

        #endregion
        public abstract OBaseObject Clone(OCodeContainer newParent);

        public abstract object GetRepresentation();

        /// <summary>
        /// Copies only the code; fields declared by subclasses are not copied here.
        /// </summary>
        public virtual void PopulateClone(OBaseObject clone) {
            clone.ObjectCode = ObjectCode;
        }


        public Course GetCourse()
        {
            return (Course)Parent.GetObject(typeof(Course));
        }

        public OPlannerData GetData() {
            return (OPlannerData)Parent.GetObject(typeof(OPlannerData));
        }

    }

}
