/*
 * Message-only exception the tests expect for a wrong audience or a missing device code.
 */
namespace Migration.Core.Exceptions;

public class InvalidConfigurationException(string message) : Exception(message);
