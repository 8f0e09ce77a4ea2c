/*
 * Message-only exception that the tests expect when the user denies the device.
 */
namespace Migration.Core.Exceptions;

public class NotAuthenticatedException(string message) : Exception(message);
