/*
 * Class attribute holding a list of field names to hide. IsHidden does an exact, case-sensitive
 * match against the list, and HidedFields returns a fresh array copy on each call.
 */
namespace CustomAttributes
{
    using System;
    using System.Collections.Generic;

    [AttributeUsageAttribute(AttributeTargets.Class)]
    public class HideFieldsName : Attribute
    {
        private List<string> listHidedField = new List<string>();

        /// <summary>
        /// Passing no names gives an empty list, so IsHidden is then always false.
        /// </summary>
        public HideFieldsName(params string[] hiddingFields)
        {
            this.listHidedField.AddRange(hiddingFields);
        }


        public string[] HidedFields
        {
            get
            {
                return this.listHidedField.ToArray();
            }
        }

        public bool IsHidden(string fieldName)
        {
            return this.listHidedField.Contains(fieldName);
        }
    }
}
