#ifndef NATIVECAMERAPROXY_H
#define NATIVECAMERAPROXY_H

#include <string>
#include <vector>
#include <opencv2/core.hpp>
#include <opencv2/objdetect.hpp>
#include <opencv2/videoio.hpp>

/// The native side of OpenCVProxy.ManagedCameraProxy. m_active must stay the first member: the
/// managed struct NativeCameraProxy reads it through a pointer as a one-byte bool.
class NativeCameraProxy {
public:
	typedef std::vector<cv::Rect> FaceList;

	bool m_active;

	NativeCameraProxy();

	/// Opens the camera (or the file that OPENCVPROXY_CAMERA_FILE names) and loads the face
	/// cascade. Returns 0, or 1 when the camera can't be opened, 2 when the cascade can't be loaded.
	int activate();
	/// Reads one mirrored frame and finds the faces in it. Returns false when no frame is read.
	bool poll();
	void deactivate();

	int cameraWidth() const { return m_frame.cols; }
	int cameraHeight() const { return m_frame.rows; }
	/// Faces of the latest poll, in frame pixels.
	const FaceList& faces() const { return m_faces; }

	/// Writes cameraWidth x cameraHeight RGBA pixels of the latest frame, top row first.
	void copyFrame(unsigned char* rgba) const;

private:
	bool open();

	std::string m_source;
	cv::VideoCapture m_capture;
	cv::CascadeClassifier m_cascade;
	cv::Mat m_frame;
	FaceList m_faces;
};

#endif
