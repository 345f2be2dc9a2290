/* Stand-in for user32's PostMessage, as FormMain calls it, under Mono: it hands the message to
 * Mono's own System.Windows.Forms.XplatUI.PostMessage through the Mono embedding API, which queues
 * it for the window's UI thread. The caller is always a managed thread, so it is attached already.
 * The mono symbols are left for the running mono process to supply (the Debian mono executable
 * carries the runtime itself; linking libmono-2.0 would load a second, idle runtime). */
#include <mono/metadata/appdomain.h>
#include <mono/metadata/assembly.h>
#include <mono/metadata/class.h>
#include <mono/metadata/object.h>

static MonoMethod *post;

int PostMessage(void *hwnd, unsigned int msg, void *wparam, void *lparam)
{
    if (!post) {
        MonoAssemblyName *name = mono_assembly_name_new("System.Windows.Forms");
        MonoAssembly *swf = mono_assembly_loaded(name);
        mono_assembly_name_free(name);
        if (!swf)
            return 0;
        MonoClass *cls = mono_class_from_name(mono_assembly_get_image(swf), "System.Windows.Forms", "XplatUI");
        if (!cls || !(post = mono_class_get_method_from_name(cls, "PostMessage", 4)))
            return 0;
    }
    void *args[4] = { &hwnd, &msg, &wparam, &lparam };
    MonoObject *exc = NULL;
    MonoObject *ret = mono_runtime_invoke(post, NULL, args, &exc);
    return !exc && ret && *(MonoBoolean *)mono_object_unbox(ret);
}
