// Stand-in for the native inference engine "vimo_inference" that the library in src/ wraps.
// The maker's engine cannot be had here, so this plain replacement lets the library's code run:
// it does the container work for real (values, tensors, sequences, status objects, solutions)
// and answers with results computed from its input. It is not a neural network.
// Spec: ../shared/engine-standin.md. Built by stubs/vimo_inference.targets with g++.
#include <cstdint>
#include <cstring>
#include <fstream>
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
    for (auto& kv : entries(v)) if (kv.first == key) return kv.second;
    return nullptr;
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

Status* not_yet(const char* what) { return fail(InternalError, std::string(what) + " is not implemented"); }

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

static Status* CreateModule(Solution*, Value*, int32_t, int32_t, void**) { return not_yet("CreateModule"); }
static Status* CreatePipelines(Solution*, Value*, int32_t, int32_t, void**) { return not_yet("CreatePipelines"); }
static Status* GetModuleInfoFromModule(void*, Value**) { return not_yet("GetModuleInfoFromModule"); }
static Status* GetModuleParams(void*, Value**) { return not_yet("GetModuleParams"); }
static Status* SetModuleParams(void*, Value*) { return not_yet("SetModuleParams"); }
static Status* RunModule(void*, Value*, Value**) { return not_yet("RunModule"); }
static Status* SaveModuleParams(void*, Value*) { return not_yet("SaveModuleParams"); }
static Status* LoadModuleParams(void*, Value*) { return not_yet("LoadModuleParams"); }
static void ReleaseModule(void*) {}
static Status* RunPipelines(void*, Value*, Value**) { return not_yet("RunPipelines"); }
static void ReleasePipelines(void*) {}
static Status* ConvertToAnyResponse(Value*, Value**) { return not_yet("ConvertToAnyResponse"); }
static Status* Visualize(Value*, Value*, Value**) { return not_yet("Visualize"); }
static Status* ConvertResponseToBoundingBox(Value*, Value**) { return not_yet("ConvertResponseToBoundingBox"); }
static Status* RoiAlign(Value*, Value*, Value*, Value**) { return not_yet("RoiAlign"); }
static Status* GetLoggingConfig(int32_t*, Value**) { return not_yet("GetLoggingConfig"); }
static Status* SetLoggingConfig(int32_t, Value*) { return not_yet("SetLoggingConfig"); }
static Status* GetLicenseInfo(Value**) { return not_yet("GetLicenseInfo"); }
static Status* BindLicenseKey(Value*) { return not_yet("BindLicenseKey"); }
static Status* UnbindLicenseKey(Value*) { return not_yet("UnbindLicenseKey"); }
static Status* RefreshLicenseStatus() { return not_yet("RefreshLicenseStatus"); }
static Status* CreateModuleWithOption(Solution*, Value*, Value*, void**) { return not_yet("CreateModuleWithOption"); }
static Status* CreatePipelinesWithOptions(Solution*, Value*, Value*, void**) { return not_yet("CreatePipelinesWithOptions"); }
static Status* SetCustomLogger(LoggerCallBack) { return not_yet("SetCustomLogger"); }
static Status* QueryModuleFeature(void*, int32_t, Value**) { return not_yet("QueryModuleFeature"); }
static Status* RunModuleBatch(void*, Value*, Value**) { return not_yet("RunModuleBatch"); }
static Status* RunPipelinesBatch(void*, Value*, Value**) { return not_yet("RunPipelinesBatch"); }
static Status* ConvertResponseToBoundingBoxAndMask(Value*, Value**) { return not_yet("ConvertResponseToBoundingBoxAndMask"); }
static Status* ConvertResponseToMinAreaRectAndMask(Value*, Value**) { return not_yet("ConvertResponseToMinAreaRectAndMask"); }
static Status* ConvertResponseToMinAreaRect(Value*, Value**) { return not_yet("ConvertResponseToMinAreaRect"); }
static Status* GetPipelinesModuleInfoList(void*, Value**) { return not_yet("GetPipelinesModuleInfoList"); }
static Status* GetPipelinesParams(void*, Value*, Value**) { return not_yet("GetPipelinesParams"); }
static Status* SetPipelinesParams(void*, Value*, Value*) { return not_yet("SetPipelinesParams"); }
static Status* SavePipelinesParams(void*, Value*) { return not_yet("SavePipelinesParams"); }
static Status* LoadPipelinesParams(void*, Value*) { return not_yet("LoadPipelinesParams"); }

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
