/*
 * Explicit ITest implementation that always returns the fixed string "TEST".
 */
namespace Morph.Agent
{
    public class Test : ITest
    {
        string ITest.Test()
        {
            return "TEST";
        }
    }
}
