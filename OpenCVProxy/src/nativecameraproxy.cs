using System.Runtime.InteropServices;

namespace OpenCVProxy {

	/// <summary>
	/// The managed view of the C++ NativeCameraProxy (nativecameraproxy.h) in libopencvproxy. It is
	/// only ever used through a pointer to the native object, whose first member is the one-byte
	/// bool m_active.
	/// </summary>
	public unsafe struct NativeCameraProxy {
		public bool m_active;

		public int cameraWidth() {
			fixed (NativeCameraProxy* self = &this) {
				return ncp_cameraWidth(self);
			}
		}

		public int cameraHeight() {
			fixed (NativeCameraProxy* self = &this) {
				return ncp_cameraHeight(self);
			}
		}

		public struct FaceList {
			/// <summary>
			/// Opaque: a native iterator over the faces of the latest poll.
			/// </summary>
			public struct const_iterator {
			}
		}

		const string LIBRARY = "opencvproxy";

		[DllImport(LIBRARY)] internal static extern NativeCameraProxy* ncp_create();
		[DllImport(LIBRARY)] internal static extern void ncp_destroy(NativeCameraProxy* p);
		[DllImport(LIBRARY)] internal static extern int ncp_activate(NativeCameraProxy* p);
		[DllImport(LIBRARY)] internal static extern int ncp_poll(NativeCameraProxy* p);
		[DllImport(LIBRARY)] internal static extern void ncp_deactivate(NativeCameraProxy* p);
		[DllImport(LIBRARY)] internal static extern int ncp_cameraWidth(NativeCameraProxy* p);
		[DllImport(LIBRARY)] internal static extern int ncp_cameraHeight(NativeCameraProxy* p);
		[DllImport(LIBRARY)] internal static extern void ncp_copyFrame(NativeCameraProxy* p, void* rgba);
		[DllImport(LIBRARY)] internal static extern int ncp_faceCount(NativeCameraProxy* p);
		[DllImport(LIBRARY)] internal static extern void ncp_faceAt(NativeCameraProxy* p, int index, int* rect);
		[DllImport(LIBRARY)] internal static extern FaceList.const_iterator* ncp_faceBegin(NativeCameraProxy* p);
		[DllImport(LIBRARY)] internal static extern int ncp_faceNext(NativeCameraProxy* p, FaceList.const_iterator* it, int* rect);
		[DllImport(LIBRARY)] internal static extern void ncp_faceIteratorDestroy(FaceList.const_iterator* it);
	}
}
