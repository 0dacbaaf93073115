// Stand-in for the native inference engine "vimo_inference" that the library in src/ wraps.
// The maker's engine cannot be had here, so this plain replacement lets the library's code run:
// it does the container work for real (values, tensors, sequences, status objects, solutions,
// modules, pipelines, parameters, files) and answers each module with results computed from the
// request image by simple rules (foreground: gray >= 128). It is not a neural network, and it
// has no licence server: the licence calls always refuse.
// Spec: ../shared/engine-standin.md. Built by stubs/vimo_inference.targets with g++.
#include <algorithm>
#include <cmath>
#include <cstdint>
#include <cstring>
#include <fstream>
#include <functional>
#include <map>
#include <mutex>
#include <sstream>
#include <string>
#include <vector>

namespace {

enum Code {
    InvalidArgument = 10000, FileNotExists = 10001, InvalidImageData = 10002, NotInit = 10003,
    ValidateFailed = 10004, SolutionLoadFailed = 20000, ModuleCreateFailed = 20100,
    PipelinesCreateFailed = 20200, InternalError = 30000, LicenseError = 40000
};
enum Scalar { Undefined = 0, Uint8, Int8, Uint16, Int16, Int32, Float32, Float64 };

struct Status { int code; std::string msg; };
struct Err { int code; std::string msg; };

// A value is a tensor or a sequence of values; it is reference counted, so a child handed out
// by GetValue or kept by a sequence lives on after its parent or its creator releases it.
struct Value {
    int refs = 1;
    bool seq = false;
    std::vector<Value*> items;
    int type = Undefined;
    std::vector<int64_t> shape;
    std::vector<uint8_t> own;
    void* data = nullptr;
};
struct TensorInfo { int type; std::vector<int64_t> dims; };

std::mutex g_refs;
Value* retain(Value* v) { std::lock_guard<std::mutex> l(g_refs); ++v->refs; return v; }
void release(Value* v) {
    if (!v) return;
    {
        std::lock_guard<std::mutex> l(g_refs);
        if (--v->refs > 0) return;
    }
    for (auto* c : v->items) release(c);
    delete v;
}

size_t elem_size(int t) {
    switch (t) {
        case Uint8: case Int8: return 1;
        case Uint16: case Int16: return 2;
        case Int32: case Float32: return 4;
        case Float64: return 8;
    }
    throw Err{InvalidArgument, "unknown scalar type " + std::to_string(t)};
}
size_t elem_count(const Value* v) {
    size_t n = 1;
    for (auto d : v->shape) n *= (size_t)d;
    return n;
}

Value* tensor(int type, std::vector<int64_t> shape, const void* src = nullptr) {
    for (auto d : shape) if (d < 0) throw Err{InvalidArgument, "negative dimension"};
    auto* v = new Value;
    v->type = type;
    v->shape = std::move(shape);
    v->own.assign(elem_count(v) * elem_size(type) + 1, 0);
    v->data = v->own.data();
    if (src) std::memcpy(v->data, src, v->own.size() - 1);
    return v;
}
// Takes over the references in items.
Value* seq(std::vector<Value*> items) {
    auto* v = new Value;
    v->seq = true;
    v->items = std::move(items);
    return v;
}
Value* clone(const Value* v) {
    if (!v->seq) return tensor(v->type, v->shape, v->data);
    std::vector<Value*> items;
    for (auto* c : v->items) items.push_back(clone(c));
    return seq(items);
}

// ---- building values in the library's wire form ----
Value* str(const std::string& s) { return tensor(Uint8, {(int64_t)s.size()}, s.data()); }
Value* i32(int32_t x) { return tensor(Int32, {1}, &x); }
Value* f32(float x) { return tensor(Float32, {1}, &x); }

using Entries = std::vector<std::pair<std::string, Value*>>;
Value* dict(const Entries& e) {
    std::vector<Value*> keys, vals;
    for (auto& kv : e) { keys.push_back(str(kv.first)); vals.push_back(kv.second); }
    return seq({seq(keys), seq(vals)});
}

// ---- reading values ----
Value* need(Value* v) { if (!v) throw Err{InvalidArgument, "null value"}; return v; }
std::string rstr(Value* v) {
    need(v);
    if (v->seq || v->type != Uint8) throw Err{InvalidArgument, "value is not a string"};
    return std::string((const char*)v->data, elem_count(v) * (v->shape.empty() ? 0 : 1));
}
double rnum(Value* v, size_t i = 0) {
    need(v);
    if (v->seq || v->shape.empty() || i >= elem_count(v)) throw Err{InvalidArgument, "value is not a number"};
    switch (v->type) {
        case Uint8: return ((uint8_t*)v->data)[i];
        case Int8: return ((int8_t*)v->data)[i];
        case Uint16: return ((uint16_t*)v->data)[i];
        case Int16: return ((int16_t*)v->data)[i];
        case Int32: return ((int32_t*)v->data)[i];
        case Float32: return ((float*)v->data)[i];
        case Float64: return ((double*)v->data)[i];
    }
    throw Err{InvalidArgument, "value is not a number"};
}
bool is_dict(Value* v) {
    return v && v->seq && v->items.size() == 2 && v->items[0]->seq && v->items[1]->seq;
}
Entries entries(Value* v) {
    Entries e;
    if (!is_dict(v)) return e;
    auto& k = v->items[0]->items;
    auto& x = v->items[1]->items;
    for (size_t i = 0; i < k.size() && i < x.size(); ++i) e.push_back({rstr(k[i]), x[i]});
    return e;
}
Value* field(Value* v, const std::string& key) {
    if (!is_dict(v)) return nullptr;
    auto& k = v->items[0]->items;
    auto& x = v->items[1]->items;
    for (size_t i = 0; i < k.size() && i < x.size(); ++i) if (rstr(k[i]) == key) return x[i];
    return nullptr;
}
std::vector<Value*> list(Value* v, const char* key) {
    auto* f = field(v, key);
    return f && f->seq ? f->items : std::vector<Value*>{};
}

// ---- status and logging ----
Status* fail(int code, const std::string& msg) { return new Status{code, msg}; }

template <class F> Status* guard(F f) {
    try { f(); return nullptr; }
    catch (Err& e) { return fail(e.code, e.msg); }
    catch (std::exception& e) { return fail(InternalError, e.what()); }
}

typedef void (*LoggerCallBack)(int32_t, const char*);
std::mutex g_log;
int g_level = 2;  // Info
std::string g_log_path;
LoggerCallBack g_logger = nullptr;

void log(int level, const std::string& msg) {
    std::lock_guard<std::mutex> l(g_log);
    if (level > g_level) return;
    if (!g_log_path.empty()) {
        std::ofstream out(g_log_path, std::ios::app);
        out << msg << "\n";
    }
    if (g_logger) g_logger(level, msg.c_str());
}

// ---- solutions ----
const char* const kTypeNames[] = {"None", "Classification", "Detection", "Ocr", "Segmentation",
    "SequenceOcr", "MultiRoi", "UAD", "DetRotation", "MultiRotatedRoi", "SmartMatch", "SOCV", "USOCV"};
const int kTypeCount = sizeof(kTypeNames) / sizeof(kTypeNames[0]);
const char* const kVersion = "6.0.0-standin";

struct ModDef { std::string id, name; int type; };
struct Solution {
    std::vector<ModDef> mods;
    std::vector<std::pair<std::string, std::string>> edges;
    const ModDef& find(const std::string& id) const {
        for (auto& m : mods) if (m.id == id) return m;
        throw Err{InvalidArgument, "unknown module id: " + id};
    }
};

Value* module_info(const ModDef& m) {
    return dict({{"id", str(m.id)}, {"type", i32(m.type)}, {"features", seq({})},
                 {"model_version", str(kVersion)}, {"default_shifting", tensor(Int32, {2})},
                 {"default_padding", tensor(Int32, {2})}, {"name", str(m.name)}});
}

Solution* parse_solution(const std::string& text) {
    auto* sol = new Solution;
    std::istringstream in(text);
    std::string line;
    int no = 0;
    try {
        while (std::getline(in, line)) {
            ++no;
            auto hash = line.find('#');
            if (hash != std::string::npos) line.erase(hash);
            std::istringstream words(line);
            std::string what, a, b;
            if (!(words >> what)) continue;
            auto bad = [&](const std::string& why) {
                return Err{SolutionLoadFailed, "line " + std::to_string(no) + ": " + why};
            };
            if (what == "module") {
                if (!(words >> a >> b)) throw bad("module needs an id and a type");
                int type = 0;
                for (int t = 1; t < kTypeCount; ++t) if (b == kTypeNames[t]) type = t;
                if (!type) throw bad("unknown module type " + b);
                for (auto& m : sol->mods) if (m.id == a) throw bad("duplicate module id " + a);
                std::string name;
                std::getline(words, name);
                name.erase(0, name.find_first_not_of(" \t\r"));
                name.erase(name.find_last_not_of(" \t\r") + 1);
                sol->mods.push_back({a, name.empty() ? a : name, type});
            } else if (what == "edge") {
                if (!(words >> a >> b)) throw bad("edge needs two module ids");
                for (auto* id : {&a, &b}) {
                    bool known = false;
                    for (auto& m : sol->mods) known |= m.id == *id;
                    if (!known) throw bad("unknown module id " + *id);
                }
                sol->edges.push_back({a, b});
            } else {
                throw bad("unknown statement " + what);
            }
        }
    } catch (...) {
        delete sol;
        throw;
    }
    log(2, "solution loaded: " + std::to_string(sol->mods.size()) + " modules, " +
               std::to_string(sol->edges.size()) + " edges");
    return sol;
}

// ---- geometry ----
struct Rc { int x = 0, y = 0, w = 0, h = 0; };
struct RR { float cx = 0, cy = 0, w = 0, h = 0, a = 0; };
struct P { float x, y; };

Value* rect(Rc r) { int32_t d[4] = {r.x, r.y, r.w, r.h}; return tensor(Int32, {4}, d); }
Value* rrect(RR r) { float d[5] = {r.cx, r.cy, r.w, r.h, r.a}; return tensor(Float32, {5}, d); }
Value* pts(const std::vector<P>& p) {
    std::vector<Value*> items;
    for (auto& q : p) { float d[2] = {q.x, q.y}; items.push_back(tensor(Float32, {2}, d)); }
    return seq(items);
}
Rc read_rect(Value* v) { return {(int)rnum(v, 0), (int)rnum(v, 1), (int)rnum(v, 2), (int)rnum(v, 3)}; }
RR read_rrect(Value* v) {
    return {(float)rnum(v, 0), (float)rnum(v, 1), (float)rnum(v, 2), (float)rnum(v, 3), (float)rnum(v, 4)};
}
std::vector<P> read_pts(Value* v) {
    std::vector<P> p;
    if (v && v->seq) for (auto* q : v->items) p.push_back({(float)rnum(q, 0), (float)rnum(q, 1)});
    return p;
}
RR rr_of(Rc r) { return {r.x + r.w / 2.f, r.y + r.h / 2.f, (float)r.w, (float)r.h, 0}; }
std::vector<P> corners(Rc r) {
    return {{(float)r.x, (float)r.y}, {(float)(r.x + r.w), (float)r.y},
            {(float)(r.x + r.w), (float)(r.y + r.h)}, {(float)r.x, (float)(r.y + r.h)}};
}
std::vector<P> corners(RR r) {
    double t = r.a * M_PI / 180, c = std::cos(t), s = std::sin(t);
    std::vector<P> p;
    for (auto d : {P{-r.w / 2, -r.h / 2}, P{r.w / 2, -r.h / 2}, P{r.w / 2, r.h / 2}, P{-r.w / 2, r.h / 2}})
        p.push_back({(float)(r.cx + d.x * c - d.y * s), (float)(r.cy + d.x * s + d.y * c)});
    return p;
}
Rc bbox(const std::vector<P>& p) {
    if (p.empty()) return {};
    float x0 = p[0].x, y0 = p[0].y, x1 = x0, y1 = y0;
    for (auto& q : p) { x0 = std::min(x0, q.x); y0 = std::min(y0, q.y); x1 = std::max(x1, q.x); y1 = std::max(y1, q.y); }
    int ix = (int)std::floor(x0), iy = (int)std::floor(y0);
    return {ix, iy, (int)std::ceil(x1) - ix, (int)std::ceil(y1) - iy};
}

// ---- images and regions ----
struct Image {
    int rows, cols, ch;
    const uint8_t* d;
    float gray(int x, int y) const {
        int s = 0;
        for (int c = 0; c < ch; ++c) s += d[((size_t)y * cols + x) * ch + c];
        return (float)s / ch;
    }
};
Image image_of(Value* v) {
    if (!v || v->seq || v->shape.size() < 2 || elem_count(v) == 0) throw Err{InvalidImageData, "request image is empty"};
    if (v->type != Uint8) throw Err{InvalidImageData, "only 8-bit images are handled"};
    return {(int)v->shape[0], (int)v->shape[1], v->shape.size() > 2 ? (int)v->shape[2] : 1, (const uint8_t*)v->data};
}
Rc clip(Rc r, const Image& im) {
    if (r.w <= 0 || r.h <= 0) return {0, 0, im.cols, im.rows};
    int x0 = std::max(0, r.x), y0 = std::max(0, r.y);
    int x1 = std::min(im.cols, r.x + r.w), y1 = std::min(im.rows, r.y + r.h);
    return {x0, y0, std::max(0, x1 - x0), std::max(0, y1 - y0)};
}
Rc region_of(Value* req, const Image& im) {
    auto* t = field(req, "infer_roi_type");
    int type = t ? (int)rnum(t) : 0;
    auto* roi_value = field(req, "roi");
    auto* rr_value = field(req, "rotated_roi");
    Rc roi = roi_value ? read_rect(roi_value) : Rc{};
    RR rr = rr_value ? read_rrect(rr_value) : RR{};
    if (type == 1) return clip(roi, im);
    if (type == 2 || (rr.w != 0 && rr.h != 0)) return clip(bbox(corners(rr)), im);
    return clip(roi, im);
}

// Foreground: mean over channels at least 128; components are 4-connected, in raster order.
struct Comp { Rc box; int area = 0; double sum = 0, sumsq = 0; float lo = 255, hi = 0; };
struct Scan {
    Rc R;
    std::vector<float> gray;
    std::vector<uint8_t> fg;
    int fgcount = 0;
    std::vector<Comp> comps;
    float at(int x, int y) const { return gray[(size_t)(y - R.y) * R.w + (x - R.x)]; }
};
Scan scan(const Image& im, Rc R) {
    Scan s;
    s.R = R;
    size_t n = (size_t)R.w * R.h;
    s.gray.resize(n);
    s.fg.resize(n);
    for (int y = 0; y < R.h; ++y)
        for (int x = 0; x < R.w; ++x) {
            float g = im.gray(R.x + x, R.y + y);
            s.gray[(size_t)y * R.w + x] = g;
            s.fg[(size_t)y * R.w + x] = g >= 128;
            s.fgcount += g >= 128;
        }
    std::vector<uint8_t> seen(n);
    for (size_t start = 0; start < n; ++start) {
        if (!s.fg[start] || seen[start]) continue;
        Comp c;
        int x0 = R.w, y0 = R.h, x1 = -1, y1 = -1;
        std::vector<size_t> stack{start};
        seen[start] = 1;
        while (!stack.empty()) {
            size_t i = stack.back();
            stack.pop_back();
            int x = (int)(i % R.w), y = (int)(i / R.w);
            float g = s.gray[i];
            ++c.area; c.sum += g; c.sumsq += (double)g * g; c.lo = std::min(c.lo, g); c.hi = std::max(c.hi, g);
            x0 = std::min(x0, x); y0 = std::min(y0, y); x1 = std::max(x1, x); y1 = std::max(y1, y);
            const int dx[] = {1, -1, 0, 0}, dy[] = {0, 0, 1, -1};
            for (int k = 0; k < 4; ++k) {
                int nx = x + dx[k], ny = y + dy[k];
                if (nx < 0 || ny < 0 || nx >= R.w || ny >= R.h) continue;
                size_t j = (size_t)ny * R.w + nx;
                if (s.fg[j] && !seen[j]) { seen[j] = 1; stack.push_back(j); }
            }
        }
        c.box = {R.x + x0, R.y + y0, x1 - x0 + 1, y1 - y0 + 1};
        s.comps.push_back(c);
    }
    return s;
}
float score_of(const Comp& c) { return (float)(c.sum / c.area / 255); }
float share_of(const Scan& s) { return s.fg.empty() ? 0.f : (float)s.fgcount / s.fg.size(); }
// Float32 [h, w, 1] of gray / 255 over r, which lies inside the scanned region.
Value* float_map(const Scan& s, Rc r) {
    auto* v = tensor(Float32, {r.h, r.w, 1});
    auto* d = (float*)v->data;
    for (int y = 0; y < r.h; ++y)
        for (int x = 0; x < r.w; ++x) d[(size_t)y * r.w + x] = s.at(r.x + x, r.y + y) / 255;
    return v;
}

double pnum(Value* params, const char* key, double def) {
    auto* v = field(params, key);
    return v ? rnum(v) : def;
}
// score_thresholds {label: minimum}, where a module has them.
bool passes(Value* params, const std::string& label, float score) {
    auto* v = field(field(params, "score_thresholds"), label);
    return !v || score >= rnum(v);
}
const std::string kFg = "foreground";

Value* compute(int type, Value* params, const Image& im, Rc R) {
    Scan s = scan(im, R);
    Entries rsp{{"type", i32(type)}, {"roi", rect(R)}, {"rotated_roi", rrect(rr_of(R))}};
    std::vector<Value*> items;
    auto comp_items = [&](auto make) {
        for (size_t i = 0; i < s.comps.size(); ++i)
            if (passes(params, kFg, score_of(s.comps[i]))) items.push_back(make((int)i, s.comps[i], score_of(s.comps[i])));
    };
    auto region = [&](const Comp& c) {
        return Entries{{"bounding_rect", rect(c.box)}, {"min_area_rect", rrect(rr_of(c.box))},
                       {"area", i32(c.area)}, {"outer_contour", pts(corners(c.box))}, {"inner_contours", seq({})}};
    };
    auto character = [&](const Comp& c, float score) {
        return dict({{"label", str(kFg)}, {"score", f32(score)}, {"polygon", pts(corners(c.box))}});
    };
    switch (type) {
        case 1: {  // Classification
            float share = share_of(s);
            bool fore = share >= 0.5f;
            std::string label = fore ? kFg : "background";
            if (passes(params, label, share))
                items.push_back(dict({{"id", i32(fore)}, {"label", str(label)}, {"score", f32(share)}}));
            rsp.push_back({"labels", seq(items)});
            break;
        }
        case 2:  // Detection
        case 8:  // DetRotation
            comp_items([&](int id, const Comp& c, float score) {
                Entries e{{"id", i32(id)}, {"label", str(kFg)}, {"score", f32(score)}};
                if (type == 8) e.push_back({"angle", f32(0)});
                e.push_back({type == 8 ? "polys" : "bounding_box", pts(corners(c.box))});
                return dict(e);
            });
            rsp.push_back({"boxes", seq(items)});
            break;
        case 3:  // Ocr
        case 5:  // SequenceOcr
            comp_items([&](int id, const Comp& c, float score) {
                return dict({{"id", i32(id)}, {"label", str(kFg)}, {"comment", str("")}, {"score", f32(score)},
                             {"polygon", pts(corners(c.box))}, {"direction", i32(0)}});
            });
            rsp.push_back({"blocks", seq(items)});
            break;
        case 4: {  // Segmentation
            auto* mask = tensor(Uint8, {R.h, R.w, 1}, s.fg.data());
            rsp.push_back({"mask", mask});
            rsp.push_back({"label_map", dict({{"background", i32(0)}, {kFg, i32(1)}})});
            if (pnum(params, "with_score_map", 0)) rsp.push_back({"score_map", float_map(s, R)});
            if (pnum(params, "with_region_info", 0)) {
                comp_items([&](int id, const Comp& c, float score) {
                    double mean = c.sum / c.area;
                    Entries e{{"id", i32(id)}, {"label", str(kFg)},
                              {"long_side", f32((float)std::max(c.box.w, c.box.h))},
                              {"short_side", f32((float)std::min(c.box.w, c.box.h))},
                              {"gray_mean", f32((float)mean)}, {"gray_variance", f32((float)(c.sumsq / c.area - mean * mean))},
                              {"gray_range", i32((int)(c.hi - c.lo))}, {"mean_score", f32(score)}};
                    for (auto& kv : region(c)) e.push_back(kv);
                    return dict(e);
                });
                rsp.push_back({"region_infos", seq(items)});
            }
            break;
        }
        case 6:  // MultiRoi
        case 9: {  // MultiRotatedRoi
            for (auto* b : list(params, "boxes")) {
                bool ratio = pnum(b, "type", 1) == 1;
                float sx = ratio ? R.w : 1, sy = ratio ? R.h : 1;
                if (type == 6) {
                    items.push_back(rect({R.x + (int)std::lround(pnum(b, "x", 0) * sx), R.y + (int)std::lround(pnum(b, "y", 0) * sy),
                                          (int)std::lround(pnum(b, "width", 1) * sx), (int)std::lround(pnum(b, "height", 1) * sy)}));
                } else {
                    items.push_back(rrect({(float)(R.x + pnum(b, "center_x", 0.5) * sx), (float)(R.y + pnum(b, "center_y", 0.5) * sy),
                                           (float)(pnum(b, "width", 1) * sx), (float)(pnum(b, "height", 1) * sy),
                                           (float)pnum(b, "angle", 0)}));
                }
            }
            if (items.empty()) items.push_back(type == 6 ? rect(R) : rrect(rr_of(R)));
            rsp.push_back({"rois", seq(items)});
            break;
        }
        case 7: {  // UAD
            float share = share_of(s);
            rsp.push_back({"anomaly_score", f32(share)});
            rsp.push_back({"label", str(share > pnum(params, "abnormal_threshold", 0) ? "abnormal" : "normal")});
            if (pnum(params, "with_heatmap", 1)) rsp.push_back({"heatmap", float_map(s, R)});
            if (pnum(params, "with_abnormal_region", 0)) {
                double area_threshold = pnum(params, "area_threshold", 0);
                for (auto& c : s.comps)
                    if (c.area > area_threshold) items.push_back(dict(region(c)));
                rsp.push_back({"abnormal_regions", seq(items)});
            }
            break;
        }
        case 10: {  // SmartMatch
            Entries status;
            for (auto& t : entries(field(params, "template_params"))) {
                double threshold = pnum(t.second, "score_threshold", 0.5);
                size_t limit = (size_t)pnum(t.second, "find_num", 0), found = 0;
                for (auto& c : s.comps) {
                    if (score_of(c) < threshold || (limit && found >= limit)) continue;
                    items.push_back(dict({{"id", i32((int)found++)}, {"score", f32(score_of(c))}, {"scale_x", f32(1)},
                                          {"scale_y", f32(1)}, {"label", str(t.first)},
                                          {"matched_features", pts(corners(c.box))}, {"rotated_rect", rrect(rr_of(c.box))}}));
                }
                status.push_back({t.first, i32(found ? 0 : 1)});
            }
            rsp.push_back({"results", seq(items)});
            rsp.push_back({"run_status", dict(status)});
            break;
        }
        case 11:  // SOCV
            for (size_t i = 0; i < s.comps.size(); ++i) {
                auto& c = s.comps[i];
                items.push_back(dict({{"id", i32((int)i)}, {"bounding_rect", rect(c.box)}, {"min_area_rect", rrect(rr_of(c.box))},
                                      {"character_info", character(c, score_of(c))},
                                      {"verification_label_scores", dict({{kFg, f32(score_of(c))}})}}));
            }
            rsp.push_back({"socv_infos", seq(items)});
            break;
        case 12: {  // USOCV
            double limit = pnum(field(params, "default_usverification_params"), "abnormal_threshold", 0);
            for (size_t i = 0; i < s.comps.size(); ++i) {
                auto& c = s.comps[i];
                float anomaly = 1 - score_of(c);
                items.push_back(dict({{"id", i32((int)i)}, {"anomaly_score", f32(anomaly)}, {"bounding_rect", rect(c.box)},
                                      {"min_area_rect", rrect(rr_of(c.box))}, {"character_info", character(c, score_of(c))},
                                      {"verification_label", str(anomaly > limit ? "abnormal" : "normal")},
                                      {"heatmap", float_map(s, c.box)}}));
            }
            rsp.push_back({"usocv_infos", seq(items)});
            break;
        }
    }
    return dict(rsp);
}

Value* run_request(int type, Value* params, Value* req) {
    Image im = image_of(field(req, "image"));
    return compute(type, params, im, region_of(req, im));
}

// ---- modules and their parameter files ----
struct Module {
    ModDef def;
    Value* params;
    int max_batch;
    ~Module() { release(params); }
};

Module* create_module(Solution* s, Value* id, int max_batch) {
    auto* m = new Module{s->find(rstr(id)), dict({}), max_batch};
    log(2, "module created: " + m->def.id);
    return m;
}

const char kParamsMagic[] = "VIMO-PARAMS-1\n";
void write_tree(std::ostream& o, const Value* v) {
    o.put(v->seq ? 1 : 0);
    if (v->seq) {
        uint64_t n = v->items.size();
        o.write((const char*)&n, sizeof n);
        for (auto* c : v->items) write_tree(o, c);
        return;
    }
    int32_t type = v->type;
    uint32_t rank = (uint32_t)v->shape.size();
    o.write((const char*)&type, sizeof type);
    o.write((const char*)&rank, sizeof rank);
    o.write((const char*)v->shape.data(), rank * sizeof(int64_t));
    o.write((const char*)v->data, elem_count(v) * elem_size(type) * (rank ? 1 : 0));
}
Value* read_tree(std::istream& in) {
    auto bad = [] { return Err{InvalidArgument, "params file is damaged"}; };
    int tag = in.get();
    if (tag == 1) {
        uint64_t n = 0;
        if (!in.read((char*)&n, sizeof n)) throw bad();
        std::vector<Value*> items;
        try { for (uint64_t i = 0; i < n; ++i) items.push_back(read_tree(in)); }
        catch (...) { for (auto* c : items) release(c); throw; }
        return seq(items);
    }
    int32_t type = 0;
    uint32_t rank = 0;
    if (tag != 0 || !in.read((char*)&type, sizeof type) || !in.read((char*)&rank, sizeof rank) || rank > 16) throw bad();
    std::vector<int64_t> shape(rank);
    if (!in.read((char*)shape.data(), rank * sizeof(int64_t))) throw bad();
    auto* v = tensor(type, shape);
    if (!in.read((char*)v->data, elem_count(v) * elem_size(type) * (rank ? 1 : 0))) { release(v); throw bad(); }
    return v;
}
void save_params(Value* path, const Value* params) {
    auto p = rstr(path);
    std::ofstream out(p, std::ios::binary | std::ios::trunc);
    if (!out) throw Err{InvalidArgument, "cannot write params file: " + p};
    out << kParamsMagic;
    write_tree(out, params);
    if (!out) throw Err{InternalError, "writing params file failed: " + p};
}
Value* load_params(Value* path) {
    auto p = rstr(path);
    std::ifstream in(p, std::ios::binary);
    if (!in) throw Err{FileNotExists, "params file not found: " + p};
    std::string magic(sizeof kParamsMagic - 1, '\0');
    if (!in.read(&magic[0], magic.size()) || magic != kParamsMagic) throw Err{InvalidArgument, "not a params file: " + p};
    return read_tree(in);
}

// ---- annotations: one per item of a typed response, or the items of an AnyResponse ----
struct Ann { float score = 0; std::string label; std::vector<P> pts; int id = 0; RR rr; };

std::string sfield(Value* v, const char* key) { auto* f = field(v, key); return f ? rstr(f) : ""; }
Value* ann_value(const Ann& a) {
    return dict({{"score", f32(a.score)}, {"label", str(a.label)}, {"points", pts(a.pts)}, {"id", i32(a.id)},
                 {"rotated_rect", rrect(a.rr)}});
}

std::vector<Ann> anns_of(Value* rsp) {
    std::vector<Ann> out;
    auto add = [&](Value* item, const char* points, const char* rotated) {
        Ann a;
        a.score = (float)pnum(item, "score", 0);
        a.label = sfield(item, "label");
        a.pts = read_pts(field(item, points));
        a.id = (int)pnum(item, "id", 0);
        a.rr = field(item, rotated) ? read_rrect(field(item, rotated)) : rr_of(bbox(a.pts));
        out.push_back(a);
        return &out.back();
    };
    if (field(rsp, "annotations")) {
        for (auto* item : list(rsp, "annotations")) add(item, "points", "rotated_rect");
        return out;
    }
    int type = (int)pnum(rsp, "type", 0);
    switch (type) {
        case 1: for (auto* item : list(rsp, "labels")) add(item, "points", "rotated_rect"); break;
        case 2: for (auto* item : list(rsp, "boxes")) add(item, "bounding_box", "rotated_rect"); break;
        case 8: for (auto* item : list(rsp, "boxes")) add(item, "polys", "rotated_rect"); break;
        case 3: case 5: for (auto* item : list(rsp, "blocks")) add(item, "polygon", "rotated_rect"); break;
        case 4:
            for (auto* item : list(rsp, "region_infos")) add(item, "outer_contour", "min_area_rect")->score = (float)pnum(item, "mean_score", 0);
            break;
        case 6: case 9: {
            int id = 0;
            for (auto* item : list(rsp, "rois")) {
                Ann a;
                a.score = 1;
                a.id = id++;
                a.rr = type == 6 ? rr_of(read_rect(item)) : read_rrect(item);
                a.pts = type == 6 ? corners(read_rect(item)) : corners(a.rr);
                out.push_back(a);
            }
            break;
        }
        case 7:
            for (auto* item : list(rsp, "abnormal_regions")) {
                auto* a = add(item, "outer_contour", "min_area_rect");
                a->label = "abnormal";
                a->score = (float)pnum(rsp, "anomaly_score", 0);
            }
            break;
        case 10: for (auto* item : list(rsp, "results")) add(item, "matched_features", "rotated_rect"); break;
        case 11: case 12:
            for (auto* item : list(rsp, type == 11 ? "socv_infos" : "usocv_infos")) {
                auto* ci = field(item, "character_info");
                auto* a = add(ci, "polygon", "");
                a->id = (int)pnum(item, "id", 0);
                if (field(item, "min_area_rect")) a->rr = read_rrect(field(item, "min_area_rect"));
            }
            break;
    }
    return out;
}

Value* to_any(Value* rsp) {
    if (field(need(rsp), "annotations")) return retain(rsp);
    Entries e{{"type", i32((int)pnum(rsp, "type", 0))}};
    for (auto* key : {"roi", "rotated_roi"}) if (field(rsp, key)) e.push_back({key, retain(field(rsp, key))});
    std::vector<Value*> items;
    for (auto& a : anns_of(rsp)) items.push_back(ann_value(a));
    e.push_back({"annotations", seq(items)});
    return dict(e);
}

Rc region_rect(Value* rsp) { return field(rsp, "roi") ? read_rect(field(rsp, "roi")) : Rc{}; }
Rc box_of(const Ann& a, Rc R) { return a.pts.empty() ? R : bbox(a.pts); }

double cross(P o, P a, P b) { return (double)(a.x - o.x) * (b.y - o.y) - (double)(a.y - o.y) * (b.x - o.x); }
// Smallest-area enclosing rotated rect: rotating calipers over the convex hull.
RR min_area(std::vector<P> p) {
    std::sort(p.begin(), p.end(), [](P a, P b) { return a.x < b.x || (a.x == b.x && a.y < b.y); });
    std::vector<P> hull;
    for (int pass = 0; pass < 2; ++pass) {
        size_t base = hull.size();
        for (auto& q : p) {
            while (hull.size() >= base + 2 && cross(hull[hull.size() - 2], hull.back(), q) <= 0) hull.pop_back();
            hull.push_back(q);
        }
        hull.pop_back();
        std::reverse(p.begin(), p.end());
    }
    if (hull.size() < 2) return hull.empty() ? RR{} : RR{hull[0].x, hull[0].y, 0, 0, 0};
    RR best;
    double best_area = -1;
    for (size_t i = 0; i < hull.size(); ++i) {
        P a = hull[i], b = hull[(i + 1) % hull.size()];
        double len = std::hypot(b.x - a.x, b.y - a.y);
        if (len == 0) continue;
        double ux = (b.x - a.x) / len, uy = (b.y - a.y) / len;
        double u0 = 1e300, u1 = -1e300, v0 = 1e300, v1 = -1e300;
        for (auto& q : hull) {
            double u = q.x * ux + q.y * uy, v = -q.x * uy + q.y * ux;
            u0 = std::min(u0, u); u1 = std::max(u1, u); v0 = std::min(v0, v); v1 = std::max(v1, v);
        }
        double area = (u1 - u0) * (v1 - v0);
        if (best_area >= 0 && area >= best_area - 1e-9) continue;
        best_area = area;
        double cu = (u0 + u1) / 2, cv = (v0 + v1) / 2;
        best = {(float)(cu * ux - cv * uy), (float)(cu * uy + cv * ux), (float)(u1 - u0), (float)(v1 - v0),
                (float)(std::atan2(uy, ux) * 180 / M_PI)};
    }
    while (best.a < 0) { best.a += 90; std::swap(best.w, best.h); }
    while (best.a >= 90) { best.a -= 90; std::swap(best.w, best.h); }
    return best;
}

bool inside(const std::vector<P>& poly, double x, double y) {
    bool in = false;
    for (size_t i = 0, j = poly.size() - 1; i < poly.size(); j = i++) {
        if ((poly[i].y > y) != (poly[j].y > y) &&
            x < (poly[j].x - poly[i].x) * (y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
            in = !in;
    }
    return in;
}
// 8-bit [h, w, 1] mask over a box whose pixel (x, y) centre lies at at(x + .5, y + .5) in the
// image; 255 inside the polygon (everywhere when there is none).
template <class F> Value* polygon_mask(int w, int h, const std::vector<P>& poly, F at) {
    auto* v = tensor(Uint8, {h, w, 1});
    auto* d = (uint8_t*)v->data;
    for (int y = 0; y < h; ++y)
        for (int x = 0; x < w; ++x) {
            P c = at(x + .5, y + .5);
            d[(size_t)y * w + x] = poly.empty() || inside(poly, c.x, c.y) ? 255 : 0;
        }
    return v;
}

Value* regions_of(Value* rsp, bool rotated, bool masks) {
    Rc R = region_rect(need(rsp));
    std::vector<Value*> items;
    for (auto& a : anns_of(rsp)) {
        Rc box = box_of(a, R);
        RR rr = rotated ? (a.pts.empty() ? rr_of(R) : min_area(a.pts)) : rr_of(box);
        if (!masks) {
            items.push_back(seq({str(a.label), rotated ? rrect(rr) : rect(box)}));
            continue;
        }
        Value* mask;
        if (rotated) {
            double t = rr.a * M_PI / 180, c = std::cos(t), s = std::sin(t);
            mask = polygon_mask((int)std::lround(rr.w), (int)std::lround(rr.h), a.pts, [&](double x, double y) {
                double dx = x - rr.w / 2, dy = y - rr.h / 2;
                return P{(float)(rr.cx + dx * c - dy * s), (float)(rr.cy + dx * s + dy * c)};
            });
            box = bbox(corners(rr));
        } else {
            mask = polygon_mask(box.w, box.h, a.pts, [&](double x, double y) { return P{(float)(box.x + x), (float)(box.y + y)}; });
        }
        items.push_back(dict({{"label", str(a.label)}, {"roi", rect(box)}, {"rotated_roi", rrect(rr)}, {"roi_mask", mask}}));
    }
    return seq(items);
}

Value* visualize(Value* rsp, Value* image) {
    Image im = image_of(image);
    auto* out = clone(image);
    auto* d = (uint8_t*)out->data;
    auto plot = [&](long x, long y) {
        if (x < 0 || y < 0 || x >= im.cols || y >= im.rows) return;
        for (int c = 0; c < im.ch; ++c) d[((size_t)y * im.cols + x) * im.ch + c] = 255;
    };
    for (auto& a : anns_of(need(rsp))) {
        for (size_t i = 0; a.pts.size() > 1 && i < a.pts.size(); ++i) {
            P p = a.pts[i], q = a.pts[(i + 1) % a.pts.size()];
            long x0 = std::lround(p.x), y0 = std::lround(p.y), x1 = std::lround(q.x), y1 = std::lround(q.y);
            long dx = std::labs(x1 - x0), dy = -std::labs(y1 - y0), sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, e = dx + dy;
            for (;;) {
                plot(x0, y0);
                if (x0 == x1 && y0 == y1) break;
                long e2 = 2 * e;
                if (e2 >= dy) { e += dy; x0 += sx; }
                if (e2 <= dx) { e += dx; y0 += sy; }
            }
        }
    }
    return out;
}

// ---- pipelines: X's upstream modules along the edges (upstream first), then X ----
struct Pipeline {
    std::vector<ModDef> mods;
    std::map<std::string, Value*> params;
    ~Pipeline() { for (auto& kv : params) release(kv.second); }
    Value*& params_of(const std::string& id) {
        auto it = params.find(id);
        if (it == params.end()) throw Err{InvalidArgument, "module id not in the pipeline: " + id};
        return it->second;
    }
};

Pipeline* create_pipeline(Solution* s, Value* idv) {
    auto id = rstr(idv);
    s->find(id);
    auto* p = new Pipeline;
    std::vector<std::string> seen;
    std::function<void(const std::string&)> visit = [&](const std::string& m) {
        if (std::find(seen.begin(), seen.end(), m) != seen.end()) return;
        seen.push_back(m);
        for (auto& e : s->edges) if (e.second == m) visit(e.first);
        p->mods.push_back(s->find(m));
        p->params[m] = dict({});
    };
    visit(id);
    log(2, "pipelines created: " + id);
    return p;
}

Value* run_pipeline(Pipeline* p, Value* req) {
    log(3, "run pipelines " + p->mods.back().id);
    Image im = image_of(field(need(req), "image"));
    std::vector<Rc> regions{region_of(req, im)};
    for (size_t i = 0; i + 1 < p->mods.size(); ++i) {
        std::vector<Rc> next;
        for (auto r : regions) {
            Value* rsp = compute(p->mods[i].type, p->params_of(p->mods[i].id), im, r);
            for (auto& a : anns_of(rsp)) next.push_back(clip(box_of(a, r), im));
            release(rsp);
        }
        regions = next;
    }
    auto& last = p->mods.back();
    std::vector<Value*> items;
    for (auto r : regions) items.push_back(seq({rect(r), compute(last.type, p->params_of(last.id), im, r)}));
    return seq(items);
}

const char* const kNoLicence = "the engine stand-in has no licence server";

}  // namespace

// ---------------------------------------------------------------- ApiBase table
extern "C" {

static int32_t GetErrorCode(Status* s) { return s ? s->code : 0; }
static const char* GetErrorMessage(Status* s) { return s ? s->msg.c_str() : ""; }
static Status* CreateStatus(int32_t code, const char* msg) { return fail(code, msg ? msg : ""); }
static void ReleaseStatus(Status* s) { delete s; }

static Status* CreateTensorAsValue(const int64_t* shape, size_t len, int32_t type, Value** out) {
    return guard([&] { *out = tensor(type, std::vector<int64_t>(shape, shape + len)); });
}
static Status* CreateTensorWithDataAsValue(void* data, const int64_t* shape, size_t len, int32_t type, Value** out) {
    return guard([&] {
        elem_size(type);
        auto* v = new Value;
        v->type = type;
        v->shape.assign(shape, shape + len);
        v->data = data;  // wraps the caller's memory without copying
        *out = v;
    });
}
static Status* IsTensor(Value* v, int32_t* out) { return guard([&] { *out = !need(v)->seq; }); }
static Status* GetTensorMutableData(Value* v, void** out) {
    return guard([&] {
        if (need(v)->seq) throw Err{InvalidArgument, "value is not a tensor"};
        *out = v->data;
    });
}
static Status* CreateValueSequence(Value** in, size_t n, Value** out) {
    return guard([&] {
        std::vector<Value*> items;
        for (size_t i = 0; i < n; ++i) items.push_back(retain(need(in[i])));
        *out = seq(items);
    });
}
static Status* IsSequence(Value* v, int32_t* out) { return guard([&] { *out = need(v)->seq; }); }
static Status* GetValue(Value* v, size_t i, Value** out) {
    return guard([&] {
        if (!need(v)->seq || i >= v->items.size()) throw Err{InvalidArgument, "no value at index " + std::to_string(i)};
        *out = retain(v->items[i]);
    });
}
static Status* GetValueCount(Value* v, size_t* out) {
    return guard([&] {
        if (!need(v)->seq) throw Err{InvalidArgument, "value is not a sequence"};
        *out = v->items.size();
    });
}
static Status* GetTensorInfo(Value* v, TensorInfo** out) {
    return guard([&] {
        if (need(v)->seq) throw Err{InvalidArgument, "value is not a tensor"};
        *out = new TensorInfo{v->type, v->shape};
    });
}
static void ReleaseValue(Value* v) { release(v); }
static Status* GetScalarType(TensorInfo* i, int32_t* out) { *out = i->type; return nullptr; }
static Status* GetDimensionsCount(TensorInfo* i, size_t* out) { *out = i->dims.size(); return nullptr; }
static Status* GetDimensions(TensorInfo* i, int64_t* dims, size_t len) {
    for (size_t k = 0; k < len && k < i->dims.size(); ++k) dims[k] = i->dims[k];
    return nullptr;
}
static void ReleaseTensorInfo(TensorInfo* i) { delete i; }

// ---------------------------------------------------------------- inference table
static const char* GetVersion() { return kVersion; }

static Status* CreateSolutionFromFile(Value* path, Solution** out) {
    return guard([&] {
        auto p = rstr(path);
        std::ifstream in(p, std::ios::binary);
        if (!in) throw Err{FileNotExists, "solution file not found: " + p};
        std::stringstream text;
        text << in.rdbuf();
        *out = parse_solution(text.str());
    });
}
static Status* CreateSolutionFromMemory(const char* buffer, size_t len, Solution** out) {
    return guard([&] { *out = parse_solution(std::string(buffer, len)); });
}
static Status* GetModuleInfoList(Solution* s, Value** out) {
    return guard([&] {
        std::vector<Value*> items;
        for (auto& m : s->mods) items.push_back(module_info(m));
        *out = seq(items);
    });
}
static Status* GetEdgeList(Solution* s, Value** out) {
    return guard([&] {
        std::vector<Value*> items;
        for (auto& e : s->edges) items.push_back(seq({str(e.first), str(e.second)}));
        *out = seq(items);
    });
}
static Status* GetModuleInfoFromSolution(Solution* s, Value* id, Value** out) {
    return guard([&] { *out = module_info(s->find(rstr(id))); });
}
static void ReleaseSolution(Solution* s) { delete s; }

static Status* CreateModule(Solution* s, Value* id, int32_t, int32_t, Module** out) {
    return guard([&] { *out = create_module(s, id, 1); });
}
static Status* CreatePipelines(Solution* s, Value* id, int32_t, int32_t, Pipeline** out) {
    return guard([&] { *out = create_pipeline(s, id); });
}
static Status* GetModuleInfoFromModule(Module* m, Value** out) { return guard([&] { *out = module_info(m->def); }); }
static Status* GetModuleParams(Module* m, Value** out) { return guard([&] { *out = retain(m->params); }); }
static Status* SetModuleParams(Module* m, Value* params) {
    return guard([&] {
        auto* copy = clone(need(params));
        release(m->params);
        m->params = copy;
    });
}
static Status* RunModule(Module* m, Value* req, Value** out) {
    return guard([&] {
        log(3, "run module " + m->def.id);
        *out = run_request(m->def.type, m->params, need(req));
    });
}
static Status* SaveModuleParams(Module* m, Value* path) { return guard([&] { save_params(path, m->params); }); }
static Status* LoadModuleParams(Module* m, Value* path) {
    return guard([&] {
        auto* loaded = load_params(path);
        release(m->params);
        m->params = loaded;
    });
}
static void ReleaseModule(Module* m) { delete m; }
static Status* RunPipelines(Pipeline* p, Value* req, Value** out) { return guard([&] { *out = run_pipeline(p, req); }); }
static void ReleasePipelines(Pipeline* p) { delete p; }
static Status* ConvertToAnyResponse(Value* rsp, Value** out) { return guard([&] { *out = to_any(rsp); }); }
static Status* Visualize(Value* rsp, Value* image, Value** out) { return guard([&] { *out = visualize(rsp, image); }); }
static Status* ConvertResponseToBoundingBox(Value* rsp, Value** out) {
    return guard([&] { *out = regions_of(rsp, false, false); });
}
static Status* RoiAlign(Value* roi, Value* shifting, Value* padding, Value** out) {
    return guard([&] {
        Rc r = read_rect(need(roi));
        int sx = (int)rnum(need(shifting), 0), sy = (int)rnum(shifting, 1);
        int pw = (int)rnum(need(padding), 0), ph = (int)rnum(padding, 1);
        *out = rect({r.x + sx - pw, r.y + sy - ph, r.w + 2 * pw, r.h + 2 * ph});
    });
}
static Status* GetLoggingConfig(int32_t* level, Value** path) {
    return guard([&] {
        std::lock_guard<std::mutex> l(g_log);
        *level = g_level;
        *path = str(g_log_path);
    });
}
static Status* SetLoggingConfig(int32_t level, Value* path) {
    return guard([&] {
        auto p = rstr(path);
        std::lock_guard<std::mutex> l(g_log);
        g_level = level;
        g_log_path = p;
    });
}
static Status* GetLicenseInfo(Value** out) {
    return guard([&] { *out = str(std::string("no licence is bound: ") + kNoLicence); });
}
static Status* BindLicenseKey(Value*) { return fail(LicenseError, kNoLicence); }
static Status* UnbindLicenseKey(Value*) { return fail(LicenseError, kNoLicence); }
static Status* RefreshLicenseStatus() { return fail(LicenseError, kNoLicence); }
static Status* CreateModuleWithOption(Solution* s, Value* id, Value* option, Module** out) {
    return guard([&] { *out = create_module(s, id, (int)pnum(option, "max_batch", 1)); });
}
static Status* CreatePipelinesWithOptions(Solution* s, Value* id, Value*, Pipeline** out) {
    return guard([&] { *out = create_pipeline(s, id); });
}
static Status* SetCustomLogger(LoggerCallBack cb) {
    std::lock_guard<std::mutex> l(g_log);
    g_logger = cb;
    return nullptr;
}
static Status* QueryModuleFeature(Module* m, int32_t feature, Value** out) {
    return guard([&] {
        if (feature != 0) throw Err{InvalidArgument, "unknown module feature " + std::to_string(feature)};
        *out = i32(m->max_batch);
    });
}
static Status* RunModuleBatch(Module* m, Value* reqs, Value** out) {
    return guard([&] {
        if (!need(reqs)->seq) throw Err{InvalidArgument, "requests are not a sequence"};
        std::vector<Value*> rsps;
        try {
            for (auto* req : reqs->items) {
                log(3, "run module " + m->def.id);
                rsps.push_back(run_request(m->def.type, m->params, req));
            }
        } catch (...) { for (auto* r : rsps) release(r); throw; }
        *out = seq(rsps);
    });
}
static Status* RunPipelinesBatch(Pipeline* p, Value* reqs, Value** out) {
    return guard([&] {
        if (!need(reqs)->seq) throw Err{InvalidArgument, "requests are not a sequence"};
        std::vector<Value*> lists;
        try { for (auto* req : reqs->items) lists.push_back(run_pipeline(p, req)); }
        catch (...) { for (auto* l : lists) release(l); throw; }
        *out = seq(lists);
    });
}
static Status* ConvertResponseToBoundingBoxAndMask(Value* rsp, Value** out) {
    return guard([&] { *out = regions_of(rsp, false, true); });
}
static Status* ConvertResponseToMinAreaRectAndMask(Value* rsp, Value** out) {
    return guard([&] { *out = regions_of(rsp, true, true); });
}
static Status* ConvertResponseToMinAreaRect(Value* rsp, Value** out) {
    return guard([&] { *out = regions_of(rsp, true, false); });
}
static Status* GetPipelinesModuleInfoList(Pipeline* p, Value** out) {
    return guard([&] {
        std::vector<Value*> items;
        for (auto& m : p->mods) items.push_back(module_info(m));
        *out = seq(items);
    });
}
static Status* GetPipelinesParams(Pipeline* p, Value* id, Value** out) {
    return guard([&] { *out = retain(p->params_of(rstr(id))); });
}
static Status* SetPipelinesParams(Pipeline* p, Value* id, Value* params) {
    return guard([&] {
        auto& slot = p->params_of(rstr(id));
        auto* copy = clone(need(params));
        release(slot);
        slot = copy;
    });
}
static Status* SavePipelinesParams(Pipeline* p, Value* path) {
    return guard([&] {
        Entries e;
        for (auto& kv : p->params) e.push_back({kv.first, retain(kv.second)});
        auto* all = dict(e);
        try { save_params(path, all); } catch (...) { release(all); throw; }
        release(all);
    });
}
static Status* LoadPipelinesParams(Pipeline* p, Value* path) {
    return guard([&] {
        auto* all = load_params(path);
        for (auto& kv : entries(all)) {
            auto it = p->params.find(kv.first);
            if (it == p->params.end()) continue;
            release(it->second);
            it->second = retain(kv.second);
        }
        release(all);
    });
}

#define SLOT(f) reinterpret_cast<void*>(&f)

static void* g_api_base[] = {
    SLOT(GetErrorCode), SLOT(GetErrorMessage), SLOT(CreateStatus), SLOT(ReleaseStatus),
    SLOT(CreateTensorAsValue), SLOT(CreateTensorWithDataAsValue), SLOT(IsTensor), SLOT(GetTensorMutableData),
    SLOT(CreateValueSequence), SLOT(IsSequence), SLOT(GetValue), SLOT(GetValueCount),
    SLOT(GetTensorInfo), SLOT(ReleaseValue),
    SLOT(GetScalarType), SLOT(GetDimensionsCount), SLOT(GetDimensions), SLOT(ReleaseTensorInfo),
};

static void* g_api[] = {
    g_api_base,
    SLOT(GetVersion), SLOT(CreateSolutionFromFile), SLOT(CreateSolutionFromMemory), SLOT(CreateModule),
    SLOT(CreatePipelines), SLOT(GetModuleInfoList), SLOT(GetEdgeList),
    SLOT(GetModuleInfoFromSolution), SLOT(ReleaseSolution), SLOT(GetModuleInfoFromModule), SLOT(GetModuleParams),
    SLOT(SetModuleParams), SLOT(RunModule), SLOT(SaveModuleParams), SLOT(LoadModuleParams), SLOT(ReleaseModule),
    SLOT(RunPipelines), SLOT(ReleasePipelines), SLOT(ConvertToAnyResponse), SLOT(Visualize),
    SLOT(ConvertResponseToBoundingBox), SLOT(RoiAlign), SLOT(GetLoggingConfig), SLOT(SetLoggingConfig),
    SLOT(GetLicenseInfo), SLOT(BindLicenseKey), SLOT(UnbindLicenseKey), SLOT(RefreshLicenseStatus),
    SLOT(CreateModuleWithOption), SLOT(CreatePipelinesWithOptions), SLOT(SetCustomLogger),
    nullptr,  // SetCustomLoggerWithHelper: reserved
    SLOT(QueryModuleFeature),
    SLOT(RunModuleBatch), SLOT(RunPipelinesBatch), SLOT(ConvertResponseToBoundingBoxAndMask),
    SLOT(ConvertResponseToMinAreaRectAndMask), SLOT(ConvertResponseToMinAreaRect),
    SLOT(GetPipelinesModuleInfoList), SLOT(GetPipelinesParams), SLOT(SetPipelinesParams),
    SLOT(SavePipelinesParams), SLOT(LoadPipelinesParams),
};

__attribute__((visibility("default"))) void* ViMoInferenceGetApi(int version) {
    return version == 6 ? g_api : nullptr;
}

}  // extern "C"
