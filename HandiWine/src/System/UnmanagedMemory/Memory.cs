/*
 * Wraps the coredll LocalAlloc family to allocate, resize and free native heap blocks, and copies
 * a string into such a block as a null-terminated UTF-16 string. Blocks from AllocHLocal or
 * StringToHLocalUni are released with FreeHLocal.
 */
using System;
using System.Runtime.InteropServices;

namespace System.UnmanagedMemory
{
	class Memory 
	{
	
		private const uint LMEM_FIXED              =0x0000;
		private const uint LMEM_MOVEABLE           =0x0002;
		private const uint LMEM_ZEROINIT           =0x0040;
		/// <summary>
		/// LPTR here is zero-initialising fixed memory, since LMEM_FIXED is 0.
		/// </summary>
		private const uint LPTR                    =LMEM_ZEROINIT;


		[DllImport("coredll.dll", CharSet=CharSet.Auto, EntryPoint="LocalAlloc", SetLastError=true)]
		private static extern IntPtr LocalAlloc(uint uFlags, uint uBytes);


		[DllImport("coredll.dll", CharSet=CharSet.Auto, EntryPoint="LocalFree", SetLastError=true)]
		private static extern IntPtr LocalFree(IntPtr hMem);


		[DllImport("coredll.dll", CharSet=CharSet.Auto, EntryPoint="LocalReAlloc",SetLastError=true)]
		private static extern IntPtr LocalReAlloc(IntPtr hMem,uint uBytes,uint fuFlags);

		public static IntPtr AllocHLocal(int iBytes) 
		{
			// Returns IntPtr.Zero if the allocation fails; a negative size makes Convert.ToUInt32
			// throw.
			return   LocalAlloc( LPTR,Convert.ToUInt32(iBytes) );
		}
		public static void FreeHLocal(IntPtr hMem)
		{
			if (hMem != IntPtr.Zero)
				LocalFree(hMem);
		}
		public static IntPtr ReAllocHLocal(IntPtr hMem,IntPtr iBytes)
		{
			// LMEM_MOVEABLE lets the block move, so the returned pointer replaces hMem.
			return LocalReAlloc (hMem,Convert.ToUInt32(iBytes.ToInt32()) ,LMEM_MOVEABLE);
		}

		public static IntPtr StringToHLocalUni(string sSrc)
		{
			IntPtr dest = IntPtr.Zero;
			if(sSrc!=null)
			{
				// Two bytes per character plus a terminator; for "abc" that is 8 bytes. Only 6
				// bytes are copied, so the zero-filled last 2 bytes end the string.
				int size=(sSrc.Length+1)*2;
				
				dest = AllocHLocal(size);
				if(dest !=IntPtr.Zero)
				{
					Marshal.Copy(sSrc.ToCharArray(),0,dest,sSrc.Length);
				}
			}
			// Zero for a null string or a failed allocation.
			return dest;
		}
	}
}
