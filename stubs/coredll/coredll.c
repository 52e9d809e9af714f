/*
 * Stand-in for the Windows CE coredll (local heap and RAS dial-up calls) and for the device's
 * FENMEROUtil library (wireless card detection), for HandiWine under Mono on Linux.
 * Built as libcoredll.so: gcc -shared -fPIC -O2 -o libcoredll.so stubs/coredll/coredll.c
 *
 * Only the functions the program calls are here:
 *   LocalAlloc, LocalFree, LocalReAlloc       blocks mapped below 2 GB, because the program
 *                                             does pointer arithmetic through IntPtr.ToInt32();
 *   RasEnumEntries, RasDial, RasHangUp,       an empty phonebook: nothing can be dialled and
 *   RasGetConnectStatus                       no connection exists;
 *   FENMEROCardDetectGet/Enable/Disable       a wireless card, present and up until disabled.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <sys/mman.h>
#include <unistd.h>

#ifndef MAP_FIXED_NOREPLACE
#define MAP_FIXED_NOREPLACE 0x100000
#endif

#define EXPORT __attribute__((visibility("default")))

#define LMEM_MOVEABLE 0x0002
#define LMEM_ZEROINIT 0x0040

#define ERROR_INVALID_HANDLE 6
#define ERROR_CANNOT_FIND_PHONEBOOK_ENTRY 623

/* ---- local heap ---------------------------------------------------------------------------- */

/* Blocks are mapped between these addresses; each starts with this header, and the caller gets
 * the address just after it. */
#define HEAP_LOW 0x10000000UL
#define HEAP_HIGH 0x7fff0000UL
#define HEAP_STEP 0x10000UL
#define BLOCK_MAGIC 0x4c4d454dU

typedef struct
{
	uint32_t magic;
	uint32_t size;		/* bytes the caller asked for */
	uint64_t mapped;	/* bytes mapped, header included */
} BlockHeader;

static pthread_mutex_t s_heapLock = PTHREAD_MUTEX_INITIALIZER;
static uintptr_t s_cursor = HEAP_LOW;

static size_t PageSize(void)
{
	long lPage = sysconf(_SC_PAGESIZE);
	return lPage > 0 ? (size_t)lPage : 4096;
}

/* Maps len bytes at the first free address from the cursor on, wrapping once to HEAP_LOW.
 * Returns NULL when nothing below HEAP_HIGH is free. The caller holds s_heapLock. */
static void *MapLow(size_t len)
{
	size_t page = PageSize();
	uintptr_t start = s_cursor;
	int wrapped = 0;

	for (;;)
	{
		uintptr_t addr = (s_cursor + page - 1) & ~(uintptr_t)(page - 1);
		void *p;

		if (addr + len > HEAP_HIGH)
		{
			if (wrapped)
				return NULL;
			wrapped = 1;
			s_cursor = HEAP_LOW;
			continue;
		}
		if (wrapped && addr >= start)
			return NULL;

		p = mmap((void *)addr, len, PROT_READ | PROT_WRITE,
			MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
		if (p == (void *)addr)
		{
			s_cursor = addr + len;
			return p;
		}
		if (p != MAP_FAILED)
		{
			/* A kernel older than MAP_FIXED_NOREPLACE took the address as a hint only. */
			munmap(p, len);
		}
		else if (errno != EEXIST && errno != EPERM)
		{
			return NULL;
		}
		s_cursor = addr + HEAP_STEP;
	}
}

static BlockHeader *HeaderOf(void *hMem)
{
	BlockHeader *pHeader;

	if (hMem == NULL)
		return NULL;
	pHeader = (BlockHeader *)hMem - 1;
	if (pHeader->magic != BLOCK_MAGIC)
		return NULL;
	return pHeader;
}

/* The caller holds s_heapLock. Fresh mappings are zero-filled, so LMEM_ZEROINIT needs no work. */
static void *AllocLocked(unsigned int uBytes)
{
	size_t page = PageSize();
	size_t len = (sizeof(BlockHeader) + (size_t)uBytes + page - 1) & ~(page - 1);
	BlockHeader *pHeader = (BlockHeader *)MapLow(len);

	if (pHeader == NULL)
		return NULL;
	pHeader->magic = BLOCK_MAGIC;
	pHeader->size = uBytes;
	pHeader->mapped = len;
	return pHeader + 1;
}

EXPORT void *LocalAlloc(unsigned int uFlags, unsigned int uBytes)
{
	void *p;

	(void)uFlags;
	pthread_mutex_lock(&s_heapLock);
	p = AllocLocked(uBytes);
	pthread_mutex_unlock(&s_heapLock);
	return p;
}

/* Returns NULL on success and hMem when it is not a block from LocalAlloc. */
EXPORT void *LocalFree(void *hMem)
{
	BlockHeader *pHeader;

	if (hMem == NULL)
		return NULL;
	pthread_mutex_lock(&s_heapLock);
	pHeader = HeaderOf(hMem);
	if (pHeader != NULL)
	{
		pHeader->magic = 0;
		munmap(pHeader, (size_t)pHeader->mapped);
	}
	pthread_mutex_unlock(&s_heapLock);
	return pHeader != NULL ? NULL : hMem;
}

/* Resizes in place when the mapping is big enough; otherwise moves the block if LMEM_MOVEABLE
 * allows it, keeping the contents. Grown bytes are zero. Returns NULL on failure, leaving the
 * block as it was. */
EXPORT void *LocalReAlloc(void *hMem, unsigned int uBytes, unsigned int uFlags)
{
	BlockHeader *pHeader;
	void *pResult = NULL;

	pthread_mutex_lock(&s_heapLock);
	pHeader = HeaderOf(hMem);
	if (pHeader != NULL)
	{
		if (sizeof(BlockHeader) + (size_t)uBytes <= pHeader->mapped)
		{
			if (uBytes > pHeader->size)
				memset((char *)hMem + pHeader->size, 0, uBytes - pHeader->size);
			pHeader->size = uBytes;
			pResult = hMem;
		}
		else if (uFlags & LMEM_MOVEABLE)
		{
			pResult = AllocLocked(uBytes);
			if (pResult != NULL)
			{
				memcpy(pResult, hMem, pHeader->size);
				pHeader->magic = 0;
				munmap(pHeader, (size_t)pHeader->mapped);
			}
		}
	}
	pthread_mutex_unlock(&s_heapLock);
	return pResult;
}

/* ---- RAS: an empty phonebook ---------------------------------------------------------------- */

EXPORT int RasEnumEntries(void *pReserved, void *lpszPhoneBookPath, void *lpRasEntryNames,
	void *lpBytes, void *lpEntries)
{
	(void)pReserved;
	(void)lpszPhoneBookPath;
	(void)lpRasEntryNames;
	(void)lpBytes;
	if (lpEntries != NULL)
		*(int32_t *)lpEntries = 0;
	return 0;
}

EXPORT int RasDial(void *dialExtensions, void *szPhoneBookPath, void *rasDialParam,
	int iNotifierType, void *notifier, intptr_t *pRasConn)
{
	(void)dialExtensions;
	(void)szPhoneBookPath;
	(void)rasDialParam;
	(void)iNotifierType;
	(void)notifier;
	if (pRasConn != NULL)
		*pRasConn = 0;
	return ERROR_CANNOT_FIND_PHONEBOOK_ENTRY;
}

EXPORT int RasHangUp(void *hRasConn)
{
	(void)hRasConn;
	return 0;
}

EXPORT int RasGetConnectStatus(void *hRasConn, void *lpRasConnStatus)
{
	(void)hRasConn;
	(void)lpRasConnStatus;
	return ERROR_INVALID_HANDLE;
}

/* ---- FENMEROUtil: the wireless card --------------------------------------------------------- */

static volatile int s_iCardUp = 1;

EXPORT int FENMEROCardDetectGet(int iSocket)
{
	(void)iSocket;
	return s_iCardUp ? 1 : 0;
}

EXPORT int FENMEROCardDetectEnable(int iSocket)
{
	(void)iSocket;
	s_iCardUp = 1;
	return 1;
}

EXPORT int FENMEROCardDetectDisable(int iSocket)
{
	(void)iSocket;
	s_iCardUp = 0;
	return 1;
}
