// Stands in for the Rewired input package: Window.cs names its namespace and calls nothing of it.
namespace Rewired { }
