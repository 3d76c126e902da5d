/*
 * Field attribute carrying a display name and a Visibility value, both read back through read-only
 * properties; the one-argument constructor leaves visibility at Visibility.Visible.
 */
namespace CustomAttributes
{
    using System;

    [AttributeUsageAttribute(AttributeTargets.Field)]
    public class FieldMetaData : Attribute
    {
        private string defaultPublicName = string.Empty;
        private Visibility isShown = Visibility.Visible;

        public FieldMetaData(string name)
        {
            this.defaultPublicName = name;
        }

        /// <summary>
        /// Runs the name constructor first, then overrides the default visibility.
        /// </summary>
        public FieldMetaData(string name, Visibility visible) : this(name)
        {
            this.isShown = visible;
        }

        public string DefaultPublicName
        {
            get
            {
                return this.defaultPublicName;
            }
        }

        public Visibility Visible
        {
            get
            {
                return this.isShown;
            }
        }
    }
}
