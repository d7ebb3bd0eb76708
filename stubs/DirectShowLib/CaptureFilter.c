/* Stand-in for the capture card's DirectShow filter: a minimal native COM object (IUnknown only),
   so that the filter handed to AVControl is a real COM object, which Marshal.ReleaseComObject releases.
   It answers IUnknown and the one interface it was bound for; it frees itself at its last Release. */
#include <stdlib.h>
#include <string.h>

#define S_OK 0
#define E_NOINTERFACE ((int)0x80004002)

typedef struct { unsigned char bytes[16]; } IID;
typedef struct Filter Filter;

typedef struct
{
    int (*QueryInterface)(Filter *self, const IID *iid, void **object);
    unsigned (*AddRef)(Filter *self);
    unsigned (*Release)(Filter *self);
} FilterVtbl;

struct Filter
{
    const FilterVtbl *vtbl;
    unsigned refs;
    IID iid;
};

static const IID IID_IUnknown = {{0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46}};

static unsigned AddRef(Filter *self)
{
    return ++self->refs;
}

static unsigned Release(Filter *self)
{
    unsigned refs = --self->refs;
    if (refs == 0)
        free(self);
    return refs;
}

static int QueryInterface(Filter *self, const IID *iid, void **object)
{
    if (memcmp(iid, &IID_IUnknown, sizeof(IID)) != 0 && memcmp(iid, &self->iid, sizeof(IID)) != 0)
    {
        *object = NULL;
        return E_NOINTERFACE;
    }
    AddRef(self);
    *object = self;
    return S_OK;
}

static const FilterVtbl vtbl = { QueryInterface, AddRef, Release };

/* A new filter answering iid, with one reference, the caller's. */
Filter *CreateFilter(const IID *iid)
{
    Filter *filter = malloc(sizeof(Filter));
    filter->vtbl = &vtbl;
    filter->refs = 1;
    filter->iid = *iid;
    return filter;
}
