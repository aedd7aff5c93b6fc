/*
 * Holds an object's ID and three text properties as read by ListObjects.
 */
using System;

namespace TalriTia
{
    public class ObjectDescription
    {
        public String ID { get; set; }
        public String Type { get; set; }
        public String Description { get; set; }
        public String DisplayType { get; set; }
    }
}
