/*
 * Message-only exception that the tests expect for an unknown client id.
 */
namespace Migration.Core.Exceptions;

public class InvalidClientException(string message) : Exception(message);
