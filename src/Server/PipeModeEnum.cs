/*
 * Pipe direction modes: PIPE_READ is 0 and PIPE_WRITE is 1.
 */
namespace LOCKet.Server
{
  public enum PipeModeEnum
  {
    PIPE_READ,
    PIPE_WRITE,
  }
}
