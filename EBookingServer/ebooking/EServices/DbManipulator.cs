/*
 * Declares DbManipulator, a public class with no members, next to an import of
 * System.Data.SqlClient.
 */
using System.Data.SqlClient;

namespace EBooking.EServices
{
	public class DbManipulator
    {
    }
}
