namespace Microsoft.OBNORA.DataContract
{
    using System;
    using System.Collections.Generic;
    using Microsoft.OBNORA.Serialization;

    /// <summary>
    /// A class to store the test target.
    /// </summary>
    [DataContract(Name = "target")]
    public class Target : Item
    {
        private string category;
        private string key;
        private string note;
        private List<Target> otherTargets;

        /// <summary>
        /// Constructor for a target.
        /// </summary>
        public Target()
        {
        }

        /// <summary>
        /// Gets or Sets the Category.
        /// </summary>
        [DataMember(Name = "category", IsRequired = true)]
        public string Category
        {
            get { return this.category; }
            set { this.category = value; }
        }

        /// <summary>
        /// Get the Category.
        /// </summary>
        /// <returns>The Category set.</returns>
        public AttackSurfaceCategory GetCategory()
        {
            string[] names = Enum.GetNames(typeof(AttackSurfaceCategory));
            foreach (string name in names)
            {
                // Exact, case-sensitive name match; anything else gives Unknown.
                if (name == this.category)
                {
                    return (AttackSurfaceCategory)Enum.Parse(typeof(AttackSurfaceCategory), name);
                }
            }

            return AttackSurfaceCategory.Unknown;
        }

        /// <summary>
        /// Set the Category.
        /// </summary>
        /// <param name="category">The string of an category</param>
        public void SetCategory(AttackSurfaceCategory category)
        {
            this.category = category.ToString();
        }

        /// <summary>
        /// Gets or Sets the Key.
        /// </summary>
        [DataMember(Name = "key", IsRequired = true)]
        public string Key
        {
            get { return this.key; }
            set { this.key = value; }
        }

        /// <summary>
        /// Gets or Sets the Note.
        /// </summary>
        [DataMember(Name = "note", IsRequired = false)]
        public string Note
        {
            get { return this.note; }
            set { this.note = value; }
        }

        /// <summary>
        /// Gets or Sets OtherTargets.
        /// </summary>
        [DataMember(Name = "otherTargets", IsRequired = false)]
        public List<Target> OtherTargets
        {
            get
            {
                return this.otherTargets;
            }

            set
            {
                this.otherTargets = value;
            }
        }

        /// <summary>
        /// ToString
        /// </summary>
        /// <returns>The category and key of the target</returns>
        public override string ToString()
        {
            string delim = "";
            // The separator is added only when both parts are present, e.g. "File: a.dll", or just
            // "a.dll" if the category is empty.
            if (!String.IsNullOrEmpty(this.Category) && !String.IsNullOrEmpty(this.Key))
            {
                delim = ": ";
            }
            return this.Category + delim + this.Key;
        }

        /// <summary>
        /// Determines if an Object is equal to another Object.
        /// </summary>
        /// <param name="obj">The object to compare with</param>
        /// <returns>True or False</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            Target t = obj as Target;
            if (t == null)
            {
                return false;
            }

            // Identity is category and key; note and other targets are ignored. Keep GetHashCode
            // in step with this.
            return (this.category == t.category) && (this.key == t.key);
        }

        /// <summary>
        /// Get a unique value to represent an object.
        /// </summary>
        /// <returns>An hash code number</returns>
        public override int GetHashCode()
        {
            int iCategoryValue = (this.category != null) ? this.category.GetHashCode() : 0;
            int iKeyValue = (this.key != null) ? this.key.GetHashCode() : 0;

            return iCategoryValue ^ iKeyValue;
        }
    }
}
