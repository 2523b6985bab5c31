/*
 * Declares an empty internal model class with no members or behavior.
 */
using FenvoRix.Utilities;

namespace FenvoRix.BIOS.Models
{
    internal class TestConfig
    {
    }
}
