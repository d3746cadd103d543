using System;
using System.Windows.Forms;

namespace Demo
{
    public enum Colour { Red, Green, Blue }

    public class Base
    {
        /// <summary>Describes the item.</summary>
        public virtual string Describe(int depth) { return "base"; }
    }

    public class Derived : Base
    {
        override 
    }

    public class Form1 : Base
    {
        Button button1 = new Button();
        Colour colour;

        ///
        public int Add(int a, int b) { return a + b; }

        void Members(string s)
        {
            s.
        }

        void Handler()
        {
            button1.Click += 
        }

        void Parameters()
        {
            Math.Max(1, 
        }

        void Generic()
        {
            var list = new System.Collections.Generic.List<
        }

        void Other(string s)
        {
            // s.
            switch (colour)
            {
            }
            s = Describe(s.Length);
            whi
        }
    }
}
