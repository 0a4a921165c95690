/*
 * Signals an update reply whose JSON couldn't be deserialized.
 */
namespace Sytazo.AutoUpdater;

public class DeserializeDataException(string message) : Exception(message);
