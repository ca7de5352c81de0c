/*
 * Wraps a pointer to a native camera object and reads its active flag and frame size directly
 * through that pointer. Detected faces are exposed as a FaceList of Rectangles, whose enumerator
 * holds a native const_iterator pointer.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections;
using System.Collections.Generic;

namespace OpenCVProxy {

	public partial class ManagedCameraProxy : IDisposable {
		public partial class FaceList : IEnumerable<Rectangle> {
			protected ManagedCameraProxy m_parent;
			public FaceList(ManagedCameraProxy parent) {
				m_parent = parent;
			}

			public Rectangle this[int index] {
				get {
					return at(index);
				}
			}

			public virtual IEnumerator<Rectangle> GetEnumerator() {
				return new iterator(this);
			}

			public virtual IEnumerator GetEnumeratorBase() {
				// Generic and non-generic enumeration both go through these virtual methods, so
				// overriding GetEnumerator changes both.
				return GetEnumerator(); 
			}

			System.Collections.IEnumerator IEnumerable.GetEnumerator() {
				return this.GetEnumeratorBase();
			}

			public partial class iterator : IEnumerator<Rectangle> {
				protected ManagedCameraProxy.FaceList m_parent;

				public unsafe iterator(ManagedCameraProxy.FaceList parent) {
					m_parent = parent;
					m_it = null;
				}

				object IEnumerator.Current {
					get {
						return Current;
					}
				}

				public void Dispose() {
					Dispose(true);
					System.GC.SuppressFinalize(this);
				}

				/// <summary>
				/// Starts null in the constructor.
				/// </summary>
				protected unsafe NativeCameraProxy.FaceList.const_iterator* m_it;
			}
		}

		/// <summary>
		/// The members below dereference this pointer without a null check, so it must stay valid
		/// while they are called.
		/// </summary>
		protected unsafe NativeCameraProxy* m_native;
		protected Color[] m_pixelData;
		protected bool m_pixelDataExpired;

		protected FaceList m_faceList;

		public unsafe bool active {
			// Marshals the bool return as a single byte.
			[return: MarshalAs(UnmanagedType.U1)]
			get { 
				return m_native->m_active;
			}
		}

		public unsafe int cameraWidth() {
			return m_native->cameraWidth();
		}

		public unsafe int cameraHeight() {
			return m_native->cameraHeight();
		}

		public FaceList faceList {
			get { 
				return m_faceList;
			}
		}

		public void Dispose() {
			Dispose(true);
			// Runs after Dispose(true), so the finalizer is skipped once cleanup is done.
			System.GC.SuppressFinalize(this);
		}		
	}
}
