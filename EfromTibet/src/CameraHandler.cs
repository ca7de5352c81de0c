/*
 * Tracks the largest face a camera sees, using an OpenCV proxy that is polled on a background
 * thread. activate() starts the proxy, polls once to learn the frame size and launches the worker.
 * The worker writes the face position, the frame count and optional pixel data into internal
 * fields under m_internal_lock. The game thread calls update() to copy these into external fields,
 * which the public properties and getTexture() read, so readers see a stable snapshot between
 * calls. deactivate() clears the active flag and waits for the worker to stop before resetting
 * both copies.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Threading;

namespace EfromTibet
{
    public class CameraHandler
    {
        /// <summary>
        /// Position fields of -1 mean no face. currentlyRecognized is true only when the latest
        /// poll found a face. currentlyPopulated means the position still holds a face from a
        /// recent poll.
        /// </summary>
        public struct FaceRecord
        {
            public Rectangle position;
            public bool currentlyRecognized;
            public bool currentlyPopulated;
        }

        public struct FaceCalibration
        {
            public int maxHeight;
            public int minHeight;

            public int regularHeight;
            public int regularX; //regular x-coordinate at the nose
            public int regularY;

            public int rightmostX;
            public int leftmostX;

        }
            
        /// <summary>
        /// After the initial poll in activate(), only the worker thread uses the proxy, and the
        /// worker deactivates it when its loop ends.
        /// </summary>
        protected readonly OpenCVProxy.ManagedCameraProxy m_proxy = new OpenCVProxy.ManagedCameraProxy();

        /// <summary>
        /// Read by the game thread and refreshed only in update(), so it lags the worker by up to
        /// one update call.
        /// </summary>
        protected FaceRecord m_external_face;
        public FaceRecord face
        {
            get
            {
                return m_external_face;
            }
        }

        public Rectangle face_position
        {
            get
            {
                return m_external_face.position;
            }
        }

        public bool face_currentlyRecognized
        {
            get
            {
                return m_external_face.currentlyRecognized;
            }
        }

        public bool face_currentlyPopulated
        {
            get
            {
                return m_external_face.currentlyPopulated;
            }
        }

        public int frame_count
        {
            get
            {
                return m_external_frame_count;
            }
        }

        /// <summary>
        /// Copied into the worker's copy at activate() and on each update(), so changes take effect
        /// at the next update().
        /// </summary>
        public FaceCalibration face_calibration;
        
        protected int m_external_frame_count;

        /// <summary>
        /// When false, the worker fetches no frames and update() clears the external pixels, so
        /// getTexture() returns null.
        /// </summary>
        public bool buildTexture;
        protected GraphicsDevice m_graphicsDevice;
        public GraphicsDevice graphicsDevice
        {
            get
            {
                return m_graphicsDevice;
            }
            set
            {

                // Changing the device mid-capture is refused while the worker runs.
                if (active)
                    throw new InvalidOperationException("The CameraHandler.graphicsDevice property cannot be while camera is active.");
                // A texture built on the old device is dropped; getTexture() builds it anew.
                if (value != m_graphicsDevice) m_tex = null;
                m_graphicsDevice = value;
            }
        }

        /// <summary>
        /// Guards the internal face, frame count, pixel data and buildTexture copy shared between
        /// the worker and update().
        /// </summary>
        protected readonly object m_internal_lock = new object();
        protected FaceRecord m_internal_face;
        protected FaceCalibration m_internal_face_calibration;
        protected int m_internal_frame_count;

        protected bool m_internal_buildTexture;

        protected Color[] m_internal_pixelData;
        protected Color[] m_external_pixelData;


        protected readonly object m_activated_lock = new object();
        protected bool m_activated;
        public bool active
        {
            get
            {
                bool ret;
                lock (m_activated_lock)
                {
                    ret = m_activated;
                }
                return ret;
            }
        }

        protected Size m_cameraSize;
        public Size cameraSize
        {
            get
            {
                return m_cameraSize;
            }
        }

        /// <summary>
        /// The worker holds this lock for its whole loop, so locking it elsewhere waits until the
        /// worker has stopped.
        /// </summary>
        protected readonly object m_workerThread_lock = new object();
        protected Thread m_workerThread;

        /// <summary>
        /// Only the worker thread touches this, so it needs no lock.
        /// </summary>
        protected int m_workerThread_failedToLocateCounter;

        public CameraHandler()
        {
        }

        /// <summary>
        /// Throws if already active. The proxy is activated and polled once before the flag is set,
        /// so a failure leaves the handler inactive.
        /// </summary>
        public void activate()
        {
            lock (m_activated_lock)
            {
                if (m_activated)
                    throw new Exception("Camera proxy is already activated.");
            }

            try
            {
                m_proxy.activate();
            }
            catch (Exception f)
            {
                throw new Exception("Could not initialize OpenCV: " + f.ToString());
            }

            //try a single poll so we can get the camera size
            try
            {
                m_proxy.poll();
            }
            catch (Exception f)
            {
                // On a failed first poll the proxy is shut down so it is not left running. Errors
                // from that shutdown are swallowed so the poll error is the one reported.
                try
                {
                    m_proxy.deactivate();
                }
                catch { }

                throw new Exception("Could not perform initial poll of camera using OpenCV: " + f.ToString());
            }

            // The camera size is fixed here, and getTexture() sizes its texture from it.
            m_cameraSize.Width = m_proxy.cameraWidth();
            m_cameraSize.Height = m_proxy.cameraHeight();

            m_activated = true;

            m_external_face.position.X = -1;
            m_external_face.position.Y = -1;
            m_external_face.position.Width = -1;
            m_external_face.position.Height = -1;
            m_external_face.currentlyRecognized = false;
            m_external_face.currentlyPopulated = false;

            m_external_frame_count = 0;
            m_external_pixelData = null;

            m_internal_face.position.X = -1;
            m_internal_face.position.Y = -1;
            m_internal_face.position.Width = -1;
            m_internal_face.position.Height = -1;
            m_internal_face.currentlyRecognized = false;
            m_internal_face.currentlyPopulated = false;

            m_internal_frame_count = 0;
            m_internal_pixelData = null;

            // The settings are seeded before the thread starts, so the first poll already honours
            // buildTexture.
            m_internal_face_calibration = face_calibration;
            m_internal_buildTexture = buildTexture;

            m_workerThread = new Thread(workerThreadEntryPoint);
            m_workerThread.Start();
        }

        /// <summary>
        /// Safe to call when inactive. Clearing the flag ends the worker loop after its current
        /// poll.
        /// </summary>
        public void deactivate()
        {
            lock (m_activated_lock)
            {
                if (m_activated)
                {
                    m_activated = false;
                }
            }

            // This empty lock blocks until the worker has left its loop and deactivated the proxy,
            // so the resets below cannot be overwritten by a late poll.
            lock(m_workerThread_lock)
            {
            }


            m_external_face.position.X = -1;
            m_external_face.position.Y = -1;
            m_external_face.position.Width = -1;
            m_external_face.position.Height = -1;
            m_external_face.currentlyRecognized = false;
            m_external_face.currentlyPopulated = false;

            m_external_frame_count = 0;
           
            m_external_pixelData = null;

            m_internal_face.position.X = -1;
            m_internal_face.position.Y = -1;
            m_internal_face.position.Width = -1;
            m_internal_face.position.Height = -1;
            m_internal_face.currentlyRecognized = false;
            m_internal_face.currentlyPopulated = false;

            m_internal_frame_count = 0;
            m_internal_pixelData = null;
            
        }

        /// <summary>
        /// Call this once per frame from the game thread before reading face data or calling
        /// getTexture(). Everything is copied in one locked step, so the face and the frame count
        /// come from the same poll.
        /// </summary>
        public void update()
        {
            lock (m_internal_lock)
            {
                m_external_face = m_internal_face;
                
                m_external_frame_count = m_internal_frame_count;
                m_internal_face_calibration = face_calibration;
                m_internal_buildTexture = buildTexture;

                // Pixels are copied only when a texture is wanted, a device exists and the worker
                // has supplied a frame. The external buffer is allocated on first use and reused
                // afterwards.
                if (m_internal_buildTexture && m_graphicsDevice != null && m_internal_pixelData != null)
                {
                    if (m_external_pixelData == null)
                    {
                        m_external_pixelData = new Color[m_internal_pixelData.Length];
                    }
                    else if (m_external_pixelData.Length != m_external_pixelData.Length)
                    {
                        throw new Exception("Camera external pixel data length did not match internal pixel data length.");
                    }
                    Array.Copy(m_internal_pixelData, m_external_pixelData, m_internal_pixelData.Length);
                }
                else
                {
                    // Clearing this makes getTexture() return null until pixels arrive again.
                    m_external_pixelData = null;
                }
            }
        }

        protected Texture2D m_tex;

        /// <summary>
        /// Returns null without a device or without pixels from the last update(). The texture is
        /// created once at camera size and refilled on each call.
        /// </summary>
        public Texture2D getTexture()
        {
            if (m_graphicsDevice == null)
                return null;

            if (m_tex == null)
            {
                m_tex = new Texture2D(m_graphicsDevice, m_cameraSize.Width, 
                    m_cameraSize.Height, false, SurfaceFormat.Color);
                    
            }

            if (m_external_pixelData != null)
            {
                m_tex.SetData<Color>(m_external_pixelData, 0, m_external_pixelData.Length);
            }
            else
            {
                // The created texture is kept for later calls even when there is nothing to show
                // now.
                return null;
            }

            return m_tex;
        }

        /// <summary>
        /// Any poll failure clears the active flag, which ends the loop; the proxy is deactivated
        /// while the lock is still held.
        /// </summary>
        protected void workerThreadEntryPoint()
        {
            bool keepGoing;
            lock (m_workerThread_lock)
            {
                do
                {
                    try
                    {
                        workerThreadPoll();
                    }
                    catch
                    {
                        lock (m_activated_lock)
                        {
                            m_activated = false;
                        }
                    }

                    lock (m_activated_lock)
                    {
                        keepGoing = m_activated;
                    }
                }
                while (keepGoing);
                m_proxy.deactivate();
            }

        }

        /// <summary>
        /// Rethrows any proxy error wrapped as "Failed to poll camera data.", and
        /// workerThreadEntryPoint treats that as a stop.
        /// </summary>
        protected void workerThreadPoll()
        {
            try
            {
                m_proxy.poll();
                if (m_proxy.faceList.count > 0)
                {

                    //find the biggest face
                    long biggestSize = -1;
                    int biggest_index = 0;
                    int curr_index = 0;
                    // Keeps the face with the largest area. Because of >=, a later face wins ties:
                    // with a 40x50 face followed by a 50x40 face, index 1 is chosen.
                    foreach (Rectangle r in m_proxy.faceList)
                    {
                        long sizeR = r.Width * r.Height;
                        if (sizeR >= biggestSize)
                        {
                            biggestSize = sizeR;
                            biggest_index = curr_index;
                        }
                        curr_index++;
                    }

                    Rectangle nextFacePosition = m_proxy.faceList[biggest_index];


                    lock (m_internal_lock)
                    {
                        m_internal_face.position = nextFacePosition;
                        m_internal_face.currentlyRecognized = true;
                        m_internal_face.currentlyPopulated = true;

                        m_internal_frame_count++;

                        // Frames are fetched only while a texture is wanted, which avoids the copy
                        // otherwise.
                        if (m_internal_buildTexture)
                        {
                            m_internal_pixelData = m_proxy.getCurrentFrame();
                        }
                    }



                    // Any successful detection restarts the miss count.
                    m_workerThread_failedToLocateCounter = 0;
                }
                else
                {
                    bool wipeDetection = false;

                    // The last position survives short dropouts. Misses count 1 to 10 with the
                    // position kept, and on the 11th the position is wiped and the counter returns
                    // to 0.
                    m_workerThread_failedToLocateCounter++;
                    if (m_workerThread_failedToLocateCounter > 10)
                    {
                        m_workerThread_failedToLocateCounter = 0;
                        wipeDetection = true;
                    }
                    lock (m_internal_lock)
                    {
                        m_internal_frame_count++;
                        // The face is marked unrecognized on every miss, even while its old
                        // position is still kept.
                        m_internal_face.currentlyRecognized = false;
                        if (wipeDetection && m_internal_face.currentlyPopulated)
                        {
                            m_internal_face.currentlyPopulated = false;
                            m_internal_face.position.X = -1;
                            m_internal_face.position.Y = -1;
                            m_internal_face.position.Height = -1;
                            m_internal_face.position.Width = -1;
                        }

                        if (m_internal_buildTexture)
                        {
                            m_internal_pixelData = m_proxy.getCurrentFrame();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to poll camera data.", e);
            }

        }
    }
}
