/*
 * Rewrites list A's normalised first field into the key compared against list B.
 */
namespace Telbemex
{
    interface ITransformer
    {
        string Transform(string input);
    }
}
