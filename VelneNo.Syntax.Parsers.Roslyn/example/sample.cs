/*
 * Builds a Shape, whose Area multiplies Size by 1.5, and prints the resulting area text to the
 * console.
 */
using System;

namespace Demo
{
    #region Shapes
    /// <summary>A shape with an area.</summary>
    public class Shape
    {
        public int Size = 42;

        /// <summary>Computes the area.</summary>
        public virtual double Area() { return Size * 1.5; }
    }
    #endregion

    public class Program
    {
        static void Main()
        {
            var shape = new Shape();
            // With Size 42, Area returns 63.0, so s reads "area: 63".
            string s = "area: " + shape.Area();
            int unused;
            Console.WriteLine(s)
        }
    }
}
