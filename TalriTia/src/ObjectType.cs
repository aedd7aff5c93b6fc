/*
 * Common base for stored objects: identifier, type, description and display type, plus a Set hook
 * that does nothing here.
 */
using System;
using System.Xml.Serialization;

namespace TalriTia
{
    public class ObjectType
    {
        public String ID { get; set; }

        public String Type { get; set; }

        public String Description { get; set; }

        public String DisplayType { get; set; }

        public virtual void Set(DataBase db, bool unique)
        { }
    }
}
