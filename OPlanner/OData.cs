using System;
using System.Xml;

namespace OPlanner
{
    // Base of every object of the course model that is written to and read from the course file
    public abstract class OData : IOData
    {
        #region read/write data to file

        // The name of the element that holds the object in the course file
        public abstract string XmlTag
        {
            get;
        }

        /// <summary>
        /// Subclasses call the base first and add their attributes to the element it returns.
        /// </summary>
        public virtual XmlElement GetXmlElement(XmlDocument doc)
        {
            return doc.CreateElement(XmlTag);
        }

        /// <summary>
        /// A false result makes subclass loads stop before reading their own attributes.
        /// </summary>
        public virtual bool Load(XmlNode node)
        {
            return true;
        }

        #endregion

        // Returns the object itself when it is of the given class or interface, else null
        public virtual OData GetObject(Type type)
        {
            if (type.IsInstanceOfType(this))
                return this;
            return null;
        }
    }
}
