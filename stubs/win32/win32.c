/* Stand-in for the few calls ralritor makes into Windows' ole32 and user32, so Mono can
 * resolve them on other systems. Built into libole32.so and libuser32.so. */

typedef struct { int x, y; } POINT;

/* OLE: drag and drop registration always succeeds (S_OK); there is no OLE to register with. */
int OleInitialize(void *reserved) { return 0; }
int RegisterDragDrop(void *hwnd, void *target) { return 0; }
int RevokeDragDrop(void *hwnd) { return 0; }

/* The window sits at the screen's origin, so client and screen points are the same. */
int ClientToScreen(void *hwnd, POINT *point) { return 1; }
int ScreenToClient(void *hwnd, POINT *point) { return 1; }
