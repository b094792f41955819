/* Stand-in for the Windows calls that Form1 declares: kernel32.dll QueryPerformanceFrequency and
   QueryPerformanceCounter, and User32.dll SendMessage. Cropping.exe.config maps both DLLs here under
   Mono. SendMessage hands the message to User32.SendMessage (stubs/User32.cs) in the Cropping
   assembly through Mono's embedding API, whose functions the mono binary exports. A P/Invoke call runs
   in GC safe mode, and the runtime must only be entered in GC unsafe mode. */
#include <stdint.h>
#include <time.h>

typedef struct _MonoImage MonoImage;
typedef struct _MonoMethod MonoMethod;
typedef struct _MonoMethodDesc MonoMethodDesc;
typedef struct _MonoObject MonoObject;
MonoImage *mono_image_loaded(const char *name);
MonoMethodDesc *mono_method_desc_new(const char *name, int include_namespace);
MonoMethod *mono_method_desc_search_in_image(MonoMethodDesc *desc, MonoImage *image);
MonoObject *mono_runtime_invoke(MonoMethod *method, void *obj, void **params, MonoObject **exc);
void *mono_object_unbox(MonoObject *obj);
void *mono_threads_enter_gc_unsafe_region(void **stackdata);
void mono_threads_exit_gc_unsafe_region(void *cookie, void **stackdata);

/* A 10 MHz monotonic counter, written as the 64-bit count that Windows writes. */
int16_t QueryPerformanceFrequency(int64_t *frequency)
{
	*frequency = 10000000;
	return 1;
}

int16_t QueryPerformanceCounter(int64_t *count)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	*count = (int64_t)now.tv_sec * 10000000 + now.tv_nsec / 100;
	return 1;
}

int SendMessage(void *hWnd, int Msg, int wParam, int lParam)
{
	static MonoMethod *deliver;
	void *args[] = { &hWnd, &Msg, &wParam, &lParam }, *stackdata, *cookie;
	int result;
	cookie = mono_threads_enter_gc_unsafe_region(&stackdata);
	if (!deliver)
		deliver = mono_method_desc_search_in_image(mono_method_desc_new("User32:SendMessage", 0),
			mono_image_loaded("Cropping"));
	result = *(int *)mono_object_unbox(mono_runtime_invoke(deliver, 0, args, 0));
	mono_threads_exit_gc_unsafe_region(cookie, &stackdata);
	return result;
}
