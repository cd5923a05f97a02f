/*
 * COM interop declaration of an Active Directory user interface extending IADs that exposes a
 * readable and writable password expiration date.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ActiveDs
{
	[Guid("3E37E320-17E2-11CF-ABC4-02608C9E7553")]
	[ComImport]
	[TypeIdentifier]
	public interface IADsUser : IADs
	{
		[DispId(49)]
		DateTime PasswordExpirationDate
		{
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(49)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(49)]
			[param: In]
			set;
		}
	}
}
