#include "nativecameraproxy.h"

#include <cstdlib>
#include <opencv2/imgproc.hpp>

NativeCameraProxy::NativeCameraProxy() : m_active(false) {
}

bool NativeCameraProxy::open() {
	// Without the setting the first camera device is used; with it, a video, an image or an
	// image-sequence pattern stands in for the camera.
	if (m_source.empty())
		return m_capture.open(0);
	return m_capture.open(m_source);
}

int NativeCameraProxy::activate() {
	const char* source = std::getenv("OPENCVPROXY_CAMERA_FILE");
	m_source = source ? source : "";
	if (!open())
		return 1;
	if (!m_cascade.load(FACE_CASCADE_FILE)) {
		m_capture.release();
		return 2;
	}
	m_active = true;
	return 0;
}

bool NativeCameraProxy::poll() {
	cv::Mat frame;
	// A file that has run out is started over, so a still image keeps being seen and a file
	// replaced on disk is read again on the next pass.
	if (!m_capture.read(frame) && !m_source.empty() && open())
		m_capture.read(frame);
	if (frame.empty())
		return false;

	// Mirrored left to right, as a mirror shows the player.
	cv::flip(frame, m_frame, 1);

	cv::Mat grey;
	cv::cvtColor(m_frame, grey, cv::COLOR_BGR2GRAY);
	cv::equalizeHist(grey, grey);
	m_faces.clear();
	m_cascade.detectMultiScale(grey, m_faces, 1.1, 3, 0, cv::Size(30, 30));
	return true;
}

void NativeCameraProxy::deactivate() {
	m_capture.release();
	m_active = false;
}

void NativeCameraProxy::copyFrame(unsigned char* rgba) const {
	cv::Mat out(m_frame.rows, m_frame.cols, CV_8UC4, rgba);
	cv::cvtColor(m_frame, out, cv::COLOR_BGR2RGBA);
}

// The functions the managed side reaches by P/Invoke.
extern "C" {

typedef NativeCameraProxy::FaceList::const_iterator FaceIterator;

// A face is handed out as its centre and its size.
static void toCentre(const cv::Rect& r, int* rect) {
	rect[0] = r.x + r.width / 2;
	rect[1] = r.y + r.height / 2;
	rect[2] = r.width;
	rect[3] = r.height;
}

NativeCameraProxy* ncp_create() { return new NativeCameraProxy(); }
void ncp_destroy(NativeCameraProxy* p) { delete p; }
int ncp_activate(NativeCameraProxy* p) { return p->activate(); }
int ncp_poll(NativeCameraProxy* p) { return p->poll() ? 1 : 0; }
void ncp_deactivate(NativeCameraProxy* p) { p->deactivate(); }
int ncp_cameraWidth(NativeCameraProxy* p) { return p->cameraWidth(); }
int ncp_cameraHeight(NativeCameraProxy* p) { return p->cameraHeight(); }
void ncp_copyFrame(NativeCameraProxy* p, unsigned char* rgba) { p->copyFrame(rgba); }

int ncp_faceCount(NativeCameraProxy* p) { return (int)p->faces().size(); }
void ncp_faceAt(NativeCameraProxy* p, int index, int* rect) { toCentre(p->faces().at(index), rect); }

FaceIterator* ncp_faceBegin(NativeCameraProxy* p) { return new FaceIterator(p->faces().begin()); }
int ncp_faceNext(NativeCameraProxy* p, FaceIterator* it, int* rect) {
	if (*it == p->faces().end())
		return 0;
	toCentre(**it, rect);
	++*it;
	return 1;
}
void ncp_faceIteratorDestroy(FaceIterator* it) { delete it; }

}
