/*
 * Declares an empty class with no members or behavior.
 */
namespace LandaLio.Authentication
{
    class TraceListener
    {
    }
}
