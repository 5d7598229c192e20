/*
 * Declares ThreadCode, a class with no fields and an empty constructor.
 */
namespace StarCrossII
{
    class ThreadCode
    {
        public ThreadCode()
        {}
    }
}
