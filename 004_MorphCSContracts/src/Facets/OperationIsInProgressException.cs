/*
 * An exception type that only passes its message to the base Exception.
 */
using System;

namespace Morph.CSContracts.Facets;

public class OperationIsInProgressException(string message) : Exception(message);
