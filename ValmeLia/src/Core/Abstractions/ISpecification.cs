/*
 * Declares a predicate over a T that answers whether it is satisfied.
 */
namespace ValmeLia.Core.Abstractions
{
    public interface ISpecification<T>
    {
        bool IsSatisfied(T t);
    }
}
