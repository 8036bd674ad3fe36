/*
 * The read-only id, email and name of a customer.
 */
namespace Veltalix.Model.Core
{
    public interface Customer
    {
        string Id { get; }

        string Email { get; }

        string FirstName { get; }

        string LastName { get; }
    }
}
