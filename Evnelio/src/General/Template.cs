/*
 * An empty class with only a parameterless constructor.
 */
namespace Evnelio.General
{
    class Template
    {
        public Template() { }
    }
}
