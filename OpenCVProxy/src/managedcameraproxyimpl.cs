/*
 * Wraps a native camera proxy whose pointer m_native is created in the constructor and released
 * once by Dispose, and turns its status codes into exceptions. The call order is activate, poll,
 * then reads, then deactivate. poll only marks the cached pixel array expired; getCurrentFrame
 * copies the frame lazily and at most once per successful poll. FaceList reads rectangles by
 * index, or through an iterator that gets its native handle on the first MoveNext and frees it on
 * Reset, Dispose or finalization.
 */
using System;
using Microsoft.Xna.Framework;

namespace OpenCVProxy {

	/// <summary>
	/// The members of ManagedCameraProxy that call into the native proxy.
	/// </summary>
	public partial class ManagedCameraProxy {
		public partial class FaceList {
			public unsafe int count {
				get {
					// Asked of the native side on every read; nothing is cached.
					return NativeCameraProxy.ncp_faceCount(m_parent.m_native);
				}
			}

			/// <summary>
			/// The four ints arrive as x, y, width, height, the order the Rectangle constructor
			/// takes. The index is passed on unchecked.
			/// </summary>
			public unsafe Rectangle at(int index) {
				int* rect = stackalloc int[4];
				NativeCameraProxy.ncp_faceAt(m_parent.m_native, index, rect);
				return new Rectangle(rect[0], rect[1], rect[2], rect[3]);
			}

			public partial class iterator {
				protected Rectangle m_current;

				public Rectangle Current {
					get {
						return m_current;
					}
				}

				/// <summary>
				/// The first call creates the native iterator. When ncp_faceNext returns 0 the walk
				/// ends, and Current keeps the last face it read.
				/// </summary>
				public unsafe bool MoveNext() {
					NativeCameraProxy* native = m_parent.m_parent.m_native;
					if (m_it == null)
						m_it = NativeCameraProxy.ncp_faceBegin(native);

					int* rect = stackalloc int[4];
					if (NativeCameraProxy.ncp_faceNext(native, m_it, rect) == 0)
						return false;
					m_current = new Rectangle(rect[0], rect[1], rect[2], rect[3]);
					return true;
				}

				public void Reset() {
					// Frees the native iterator, so the next MoveNext starts again at
					// ncp_faceBegin.
					Dispose(true);
				}

				protected unsafe virtual void Dispose(bool disposing) {
					if (m_it != null) {
						// Nulling the handle after destroying it makes a second Dispose or the
						// finalizer do nothing.
						NativeCameraProxy.ncp_faceIteratorDestroy(m_it);
						m_it = null;
					}
				}

				~iterator() {
					Dispose(false);
				}
			}
		}

		public unsafe ManagedCameraProxy() {
			m_native = NativeCameraProxy.ncp_create();
			// FaceList is given this proxy to reach the native pointer through it, so m_native is
			// set first.
			m_faceList = new FaceList(this);
		}

		~ManagedCameraProxy() {
			Dispose(false);
		}

		public unsafe void activate() {
			// Status 1 means the camera failed and 2 means the cascade failed; any other value
			// returns normally.
			switch (NativeCameraProxy.ncp_activate(m_native)) {
				case 1:
					throw new Exception("The camera could not be opened.");
				case 2:
					throw new Exception("The face detection cascade could not be loaded.");
			}
		}

		public unsafe void poll() {
			if (NativeCameraProxy.ncp_poll(m_native) == 0)
				throw new Exception("No frame could be read from the camera.");
			// The flag is set only after a successful read, so a failed poll keeps the old pixels.
			m_pixelDataExpired = true;
		}

		public unsafe void deactivate() {
			NativeCameraProxy.ncp_deactivate(m_native);
		}

		/// <summary>
		/// The latest frame, mirrored, top row first. The same array is refilled only after a poll.
		/// </summary>
		public unsafe Color[] getCurrentFrame() {
			int length = cameraWidth() * cameraHeight();
			// One Color per camera pixel, for example 320 × 240 = 76800. A size change reallocates
			// the array and forces a refill.
			if (m_pixelData == null || m_pixelData.Length != length) {
				m_pixelData = new Color[length];
				m_pixelDataExpired = true;
			}
			if (m_pixelDataExpired) {
				// Pinning keeps the garbage collector from moving the array while the native side
				// writes into it.
				fixed (Color* pixels = m_pixelData) {
					NativeCameraProxy.ncp_copyFrame(m_native, pixels);
				}
				m_pixelDataExpired = false;
			}
			return m_pixelData;
		}

		protected unsafe virtual void Dispose(bool disposing) {
			// The null check makes Dispose run the native destroy only once.
			if (m_native != null) {
				NativeCameraProxy.ncp_destroy(m_native);
				m_native = null;
			}
		}
	}
}
