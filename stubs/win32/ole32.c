/* Stands in for Windows' ole32.dll under Mono: CoCreateInstance serves the Shell.Application
 * class, whose NameSpace(drive).Self.Name = label records the drive's label and prints it on
 * stderr. The interfaces are laid out as Mono reads src/Shell32/Shell32Patch.cs: IUnknown,
 * IDispatch, then the declared members, where a _VtblGap placeholder takes one slot (Windows'
 * runtime gives it the number of slots that its name ends with). */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t *BSTR;
typedef struct { uint32_t a; uint16_t b, c; uint8_t d[8]; } GUID;
typedef struct { uint16_t vt, reserved[3]; union { BSTR bstr; void *record[2]; }; } VARIANT;

#define S_OK 0
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define CLASS_E_CLASSNOTAVAILABLE ((HRESULT)0x80040111)
#define VT_BSTR 8

static const GUID CLSID_Shell = { 0x13709620, 0xC279, 0x11CE, { 0xA4, 0x9E, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00 } };
static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IDispatch = { 0x00020400, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_Shell = { 0xD8F015C0, 0xC278, 0x11CE, { 0xA4, 0x9E, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00 } };
static const GUID IID_Folder = { 0xBBCBDE60, 0xC3FF, 0x11CE, { 0x83, 0x50, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00 } };
static const GUID IID_Folder2 = { 0xF0D2D8EF, 0x3890, 0x11D2, { 0xBF, 0x8B, 0x00, 0xC0, 0x4F, 0xB9, 0x36, 0x61 } };
static const GUID IID_FolderItem = { 0xFAC32C80, 0xCBE4, 0x11CE, { 0x83, 0x50, 0x44, 0x45, 0x53, 0x54, 0x00, 0x00 } };

/* Every object here: a vtable, a reference count, the interface it answers besides IUnknown and
 * IDispatch (and Folder for a Folder2), and the drive it stands for. */
typedef struct Object {
    void **vtable;
    int refs;
    const GUID *iid;
    char drive[260];
    char label[260];
} Object;

static HRESULT QueryInterface(Object *self, const GUID *iid, void **out)
{
    if (!memcmp(iid, &IID_IUnknown, sizeof *iid) || !memcmp(iid, &IID_IDispatch, sizeof *iid)
        || !memcmp(iid, self->iid, sizeof *iid)
        || (self->iid == &IID_Folder2 && !memcmp(iid, &IID_Folder, sizeof *iid))) {
        __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
        *out = self;
        return S_OK;
    }
    *out = NULL;
    return E_NOINTERFACE;
}

static uint32_t AddRef(Object *self)
{
    return __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t Release(Object *self)
{
    int refs = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
    if (refs == 0)
        free(self);
    return refs;
}

static HRESULT GetTypeInfoCount(Object *self, unsigned *count)
{
    *count = 0;
    return S_OK;
}

static HRESULT NotImplemented(void)
{
    return E_NOTIMPL;
}

static void Utf8(const uint16_t *text, char *out, size_t size)
{
    size_t n = 0;
    for (; text && *text && n + 4 < size; text++) {
        unsigned c = *text;
        if (c >= 0xD800 && c < 0xDC00 && text[1] >= 0xDC00 && text[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++text - 0xDC00);
        if (c < 0x80) out[n++] = c;
        else if (c < 0x800) { out[n++] = 0xC0 | c >> 6; out[n++] = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { out[n++] = 0xE0 | c >> 12; out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
        else { out[n++] = 0xF0 | c >> 18; out[n++] = 0x80 | (c >> 12 & 0x3F); out[n++] = 0x80 | (c >> 6 & 0x3F); out[n++] = 0x80 | (c & 0x3F); }
    }
    out[n] = 0;
}

static Object *New(void **vtable, const GUID *iid, const char *drive)
{
    Object *object = calloc(1, sizeof *object);
    object->vtable = vtable;
    object->refs = 1;
    object->iid = iid;
    snprintf(object->drive, sizeof object->drive, "%s", drive);
    return object;
}

/* FolderItem: the gap before Name, then Name's getter and setter. */
static HRESULT FolderItem_PutName(Object *self, BSTR name)
{
    Utf8(name, self->label, sizeof self->label);
    fprintf(stderr, "Shell stand-in: %s labelled \"%s\"\n", self->drive, self->label);
    return S_OK;
}

static void *FolderItemVtable[] = {
    QueryInterface, AddRef, Release, GetTypeInfoCount, NotImplemented, NotImplemented, NotImplemented,
    NotImplemented, NotImplemented, FolderItem_PutName
};

/* Folder2: Title, the gap for Folder's other members, then Self. */
static HRESULT Folder_GetSelf(Object *self, Object **item)
{
    *item = New(FolderItemVtable, &IID_FolderItem, self->drive);
    return S_OK;
}

static void *FolderVtable[] = {
    QueryInterface, AddRef, Release, GetTypeInfoCount, NotImplemented, NotImplemented, NotImplemented,
    NotImplemented, NotImplemented, Folder_GetSelf
};

/* Shell: the gap before NameSpace, then NameSpace, with the folder passed as a VARIANT that holds
 * its path. */
static HRESULT Shell_NameSpace(Object *self, VARIANT folder, Object **result)
{
    char path[260];
    if (folder.vt != VT_BSTR)
        return E_INVALIDARG;
    Utf8(folder.bstr, path, sizeof path);
    *result = New(FolderVtable, &IID_Folder2, path);
    return S_OK;
}

static void *ShellVtable[] = {
    QueryInterface, AddRef, Release, GetTypeInfoCount, NotImplemented, NotImplemented, NotImplemented,
    NotImplemented, Shell_NameSpace
};

HRESULT CoCreateInstance(const GUID *clsid, void *outer, unsigned context, const GUID *iid, void **out)
{
    *out = NULL;
    if (memcmp(clsid, &CLSID_Shell, sizeof *clsid))
        return CLASS_E_CLASSNOTAVAILABLE;
    Object *shell = New(ShellVtable, &IID_Shell, "");
    HRESULT hr = QueryInterface(shell, iid, out);
    Release(shell);
    return hr;
}
