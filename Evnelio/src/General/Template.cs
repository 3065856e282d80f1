using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Evnelio.General
{
    /// <summary>
    /// Empty class with only a default constructor.
    /// </summary>
    class Template
    {
        public Template() { }
    }
}
