/*
 * Pairs a title with a message describing one validation failure.
 */
namespace PlatinumTools.Views;

public record ValidationError(string Title, string Message);
