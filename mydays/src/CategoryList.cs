/*
 * Defines six fixed categories, each with a code, display order, localized name and brush, and
 * hands them out through GetCategoryList. GetColorFromHexa turns "#AARRGGBB" strings into the
 * brushes.
 */
using mydays.Resources;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows;

namespace mydays
{
    public class CategoryList
    {
        /// <summary>
        /// Static fields are created once, when CategoryList is first used, so Application.Current
        /// must already exist by then. This first category takes the theme accent brush instead of
        /// a fixed color.
        /// </summary>
        static Category c1 = new Category
        {
            Code = "1",
            Index = 1,
            Name = AppResources.CategoryDefaultStr,
            Color = Application.Current.Resources["PhoneAccentBrush"] as Brush
        };

        static Category c2 = new Category
        {
            Code = "2",
            Index = 2,
            Name = AppResources.CategoryImportantStr,
            Color = GetColorFromHexa("#FFFF0097")
        };

        static Category c3 = new Category
        {
            Code = "3",
            Index = 3,
            Name = AppResources.CategoryPrivateStr,
            Color = GetColorFromHexa("#FF00ABA9")
        };

        static Category c4 = new Category
        {
            Code = "4",
            Index = 4,
            Name = AppResources.CategoryJobStr,
            Color = GetColorFromHexa("#FF8CBF26")
        };

        static Category c5 = new Category
        {
            Code = "5",
            Index = 5,
            Name = AppResources.CategoryAnniversaryStr,
            Color = GetColorFromHexa("#FFE671B8")
        };

        static Category c6 = new Category
        {
            Code = "6",
            Index = 6,
            Name = AppResources.CategoryHolidayStr,
            Color = GetColorFromHexa("#FF1BA1E2")
        };

        /// <summary>
        /// Returns a new list on every call, in code order, but it holds the same six Category
        /// objects, so changing an element changes it for every caller.
        /// </summary>
        public static List<Category> GetCategoryList()
        {
            List<Category> category = new List<Category>();
            category.Add(c1);
            category.Add(c2);
            category.Add(c3);
            category.Add(c4);
            category.Add(c5);
            category.Add(c6);
            return category;
        }

        /// <summary>
        /// Expects "#" followed by eight hex digits for alpha, red, green and blue, so "#80FF0000"
        /// gives A 128, R 255, G 0, B 0. A shorter string makes Substring throw, and a non-hex
        /// digit makes Convert.ToByte throw.
        /// </summary>
        public static SolidColorBrush GetColorFromHexa(string hexaColor)
        {
            return new SolidColorBrush(Color.FromArgb(
                           Convert.ToByte(hexaColor.Substring(1, 2), 16),
                           Convert.ToByte(hexaColor.Substring(3, 2), 16),
                           Convert.ToByte(hexaColor.Substring(5, 2), 16),
                           Convert.ToByte(hexaColor.Substring(7, 2), 16)));
        }
    }

}
