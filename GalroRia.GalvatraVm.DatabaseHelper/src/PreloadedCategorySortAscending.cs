using System;
using System.Collections.Generic;

namespace GalroRia.GalvatraVm.DatabaseHelpers
{
    internal class PreloadedCategorySortAscending : IComparer<PreloadedCategory>
    {
        public PreloadedCategorySortAscending() { }

        public int Compare(PreloadedCategory obj1, PreloadedCategory obj2)
        {
            int result;

            if (object.ReferenceEquals(obj1, obj2))
            {
                // they are the same object
                result = 0;
            }
            else if (obj1 == null)
            {
                result = 1;
            }
            else if (obj2 == null)
            {
                result = -1;
            }
            else
            {
                result = CompareProps(obj1.CategoryName, obj2.CategoryName);
            }

            return result;
        }

        private int CompareProps(string x, string y)
        {
            int result;
            if (x == null)
            {
                if (y == null)
                {
                    // They are 2 different objects both with null properties
                    result = 0;
                }
                else
                {
                    result = 1;
                }
            }
            else if (y == null)
            {
                result = -1;
            }
            else
            {
                // Alpha compare
                result = x.CompareTo(y);
            }

            return result;
        }
    }
}
