/*
 * Plain data for one category: its code, display name, position and brush, with no logic of its
 * own.
 */
using System;
using System.Windows.Media;

namespace mydays
{
    public class Category
    {
        public string Code { get; set; }
        public string Name { get; set; }
        public int    Index { get; set; }
        public Brush Color { get; set; }
    }
}
