/*
 * Attribute holding a single category string, stored as given.
 */
using System;

namespace GameCore
{
    public class CategoryAttribute : Attribute
    {
        public string category;

        public CategoryAttribute(string category) => this.category = category;
    }
}
