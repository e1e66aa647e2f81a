/*
 * Stand-in for the Windows shell's appbar service and RegisterWindowMessage, which Linux lacks.
 * Built as libshell32.so and libuser32.so beside the program (stubs/shell/shell.targets), where
 * Mono finds them for "shell32.dll" and "user32.dll". It keeps the registered bars and grants
 * each a band off the bands that the others hold on its edge; there is no taskbar here, so a lone
 * bar gets what it asks for. Each SHAppBarMessage call is written as one line to standard error.
 */
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { uint32_t cbSize; void *hWnd; uint32_t uCallbackMessage, uEdge; RECT rc; intptr_t lParam; } APPBARDATA;

enum { ABM_NEW, ABM_REMOVE, ABM_QUERYPOS, ABM_SETPOS };
enum { ABE_LEFT, ABE_TOP, ABE_RIGHT, ABE_BOTTOM };
#define MAXIMO 64

static struct { void *hWnd; uint32_t uEdge; RECT rc; int conBanda; } barras[MAXIMO];
static int nBarras;

static int buscar(void *hWnd)
{
    for (int i = 0; i < nBarras; i++) if (barras[i].hWnd == hWnd) return i;
    return -1;
}

/* Moves the proposed band inwards, keeping its height, off the bands of the other bars on its edge. */
static void apartar(APPBARDATA *d)
{
    int alto = d->rc.bottom - d->rc.top;
    for (int i = 0; i < nBarras; i++)
    {
        RECT o = barras[i].rc;
        if (barras[i].hWnd == d->hWnd || !barras[i].conBanda || barras[i].uEdge != d->uEdge) continue;
        if (o.left >= d->rc.right || d->rc.left >= o.right) continue;
        if (d->uEdge == ABE_TOP && o.bottom > d->rc.top) { d->rc.top = o.bottom; d->rc.bottom = o.bottom + alto; }
        if (d->uEdge == ABE_BOTTOM && o.top < d->rc.bottom) { d->rc.bottom = o.top; d->rc.top = o.top - alto; }
    }
}

uintptr_t SHAppBarMessage(uint32_t mensaje, APPBARDATA *d)
{
    static const char *nombres[] = { "ABM_NEW", "ABM_REMOVE", "ABM_QUERYPOS", "ABM_SETPOS" };
    RECT pedido = d->rc;
    uintptr_t r = 1;
    int i = buscar(d->hWnd);
    if (mensaje == ABM_NEW)
    {
        if (i >= 0 || nBarras == MAXIMO) r = 0;
        else { memset(&barras[nBarras], 0, sizeof barras[0]); barras[nBarras++].hWnd = d->hWnd; }
    }
    else if (mensaje == ABM_REMOVE)
    {
        if (i >= 0) barras[i] = barras[--nBarras];
        else r = 0;
    }
    else if (mensaje == ABM_QUERYPOS || mensaje == ABM_SETPOS)
    {
        apartar(d);
        if (mensaje == ABM_SETPOS && i >= 0) { barras[i].uEdge = d->uEdge; barras[i].rc = d->rc; barras[i].conBanda = 1; }
    }
    else r = 0;
    fprintf(stderr, "SHAppBarMessage %s edge=%u asked=%d,%d,%d,%d granted=%d,%d,%d,%d\n", mensaje < 4 ? nombres[mensaje] : "?",
        d->uEdge, pedido.left, pedido.top, pedido.right, pedido.bottom, d->rc.left, d->rc.top, d->rc.right, d->rc.bottom);
    return r;
}

/* One id per distinct name, from 0xC000 up; names are UTF-16, as a Unicode import passes them. */
static uint16_t nombresMensaje[MAXIMO][128];
static int nMensajes;

uint32_t RegisterWindowMessageW(const uint16_t *nombre)
{
    size_t largo = 0;
    while (nombre[largo]) largo++;
    if (largo >= 128) return 0;
    for (int i = 0; i < nMensajes; i++)
        if (memcmp(nombresMensaje[i], nombre, (largo + 1) * 2) == 0) return 0xC000 + i;
    if (nMensajes == MAXIMO) return 0;
    memcpy(nombresMensaje[nMensajes], nombre, (largo + 1) * 2);
    return 0xC000 + nMensajes++;
}
