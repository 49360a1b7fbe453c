/*
 * Declares an empty class whose only constructor takes no arguments and does nothing.
 */
namespace Charts.MAC
{
    public class MyClass
    {
        public MyClass()
        {
        }
    }
}
