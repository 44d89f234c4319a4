/*
 * Declares option sets for parameter scope, data axis, vertical and horizontal direction, and file
 * source; only ParameterScope is public.
 */
namespace Editors {
  public enum ParameterScope {
    Normal, ParametersOnly, ParametersExceptCurrent
  }

  internal enum DataAxis {
    Row, Column, Metric
  }

  internal enum VerticalDirection {
    Up, Down
  }

  internal enum HorizontalDirection {
    Left, Right
  }

  internal enum FileSource {
    LocalFile, LocalProject
  }
}
