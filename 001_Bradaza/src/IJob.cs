/*
 * Minimal job contract with one parameterless Run method that returns nothing.
 */
namespace Bradaza
{
    public interface IJob
    {
        void Run();
    }
}
