// Stand-in for the uniSWF namespaces that the sources import and use nothing from: one type that uniSWF
// has in each, only so that the using directives compile. Written for this project.
namespace pumpkin.geom { public class Rectangle { public float x, y, width, height; } }
namespace pumpkin.net { public class URLRequest { public string url; public URLRequest(string url) { this.url = url; } } }
namespace pumpkin.note { public class Note { } }
namespace pumpkin.system { public class SystemUtils { } }
namespace pumpkin.text { public class TextField : pumpkin.display.DisplayObject { public string text; } }
namespace pumpkin.tools { public class Profiler { } }
namespace pumpkin.utils { public class ArrayUtils { } }
namespace pumpkin { public class Version { } }
namespace libUniSWF.res { public class SwfAsset { } }
