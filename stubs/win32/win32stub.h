/* Shared declarations of the Windows-DLL stand-in library (see Makefile). */
#ifndef WIN32STUB_H
#define WIN32STUB_H
#include <stdint.h>

/* Posts a message into the WndProc of the Mono/WinForms window hwnd (user32.c). */
int stub_post_message(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam);

/* A static method of System.Windows.Forms.XplatUI (NULL before the runtime has loaded it), and
 * its call from any thread in the windows' application domain: 0 when it threw; a non-NULL
 * bool_result receives a bool return value (user32.c). */
void *stub_xplatui_method(const char *name, int argc);
int stub_xplatui_invoke(void *method, void **args, uint8_t *bool_result);

/* Answers SendMessage/SendMessageTimeout for messages that are not the call client's
 * (for example WM_GETICON); a weak default in user32.c answers 0 (capture.c). */
intptr_t stub_window_message(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam);

#endif
