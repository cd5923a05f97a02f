/*
 * Member-less COM interface matched by its GUID through type equivalence.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ActiveDs
{
	[Guid("FD8256D0-FD15-11CE-ABC4-02608C9E7553")]
	[ComImport]
	[TypeIdentifier]
	public interface IADs
	{
	}
}
