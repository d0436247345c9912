using System;

namespace Microsoft.OBNORA.DataContract
{
    using Microsoft.OBNORA.Serialization;

    /// <summary>
    /// The Class for an AttackSurface.
    /// </summary>
    [DataContract(Name = "item")]
    public class AttackSurface : Item
    {
        private string category;
        private string key;
        private string description;

        /// <summary>
        /// Constructor for an AttackSurface.
        /// </summary>
        public AttackSurface()
        {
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
        /// Gets or Sets the Category.
        /// </summary>
        [DataMember(Name = "category", IsRequired = true)]
        public string Category
        {
            get { return this.category; }
            set { this.category = value; }
        }

        /// <summary>
        /// Helper method to get the Category as an enumeration
        /// </summary>
        /// <returns>The Category to which the string is set</returns>
        public AttackSurfaceCategory GetCategoryEnum()
        {
            string[] names = Enum.GetNames(typeof(AttackSurfaceCategory));
            foreach (string name in names) 
            {
                // The match is exact and case-sensitive; any other string, or null, gives Unknown.
                if (name == this.category) 
                {
                    return (AttackSurfaceCategory)Enum.Parse(typeof(AttackSurfaceCategory), name);
                }
            }

            return AttackSurfaceCategory.Unknown;
        }

        /// <summary>
        /// Helper method to set the Category as an enumeration
        /// </summary>
        /// <param name="category">The category to be set on the object</param>
        public void SetCategoryEnum(AttackSurfaceCategory category)
        {
            // Stores the enum name, so it reads back exactly through GetCategoryEnum.
            this.category = category.ToString();
        }

        /// <summary>
        /// Gets or Sets the Description.
        /// </summary>
        [DataMember(Name = "description", IsRequired = false)]
        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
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

            AttackSurface asObj = obj as AttackSurface;
            if (asObj == null)
            {
                return false;
            }

            // Two surfaces are equal when category and key match; the description is ignored.
            return (this.category == asObj.category) && 
                (this.key == asObj.key);
        }

        /// <summary>
        /// Get a unique value to represent an object.
        /// </summary>
        /// <returns>An hash code number</returns>
        public override int GetHashCode()
        {
            int cateHashCode = (this.category != null) ? this.category.GetHashCode() : 0;
            int keyHashCode = (this.key != null) ? this.key.GetHashCode() : 0;

            // Must stay consistent with Equals: hashes only the category and the key.
            return cateHashCode ^ keyHashCode;
        }
    }
}
