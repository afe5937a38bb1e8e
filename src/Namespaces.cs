// Namespaces that src files name in `using` lines; their classes live in the global namespace.
namespace GameCore { }
namespace fXoDm9202VIE8131cXent1659aFunttG { }
namespace ActionPanel { }
