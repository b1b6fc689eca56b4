/*
 * Error entry that both constructors stamp with the local creation time, kept as text to the
 * millisecond.
 */
using MyApp.Helpers;
using System;

namespace MyApp.Models
{
  public class RealTimeError
  {
    public RealTimeError()
    {
      // The milliseconds follow a colon rather than a dot, as in 14:05:09:123.
      EventDate = DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss:fff" );
    }

    public RealTimeError( int code, RealTimeErrorType type, string description )
    {
      Code = code;
      Type = type;
      Description = description;
      EventDate = DateTime.Now.ToString( "yyyy-MM-dd HH:mm:ss:fff" );
    }

    public virtual string EventDate { get; set; }
    /// <summary>
    /// Neither constructor sets No, so it stays 0 until assigned.
    /// </summary>
    public int No { get; set; }
    public int Code { get; set; }
    public RealTimeErrorType Type { get; set; }
    public virtual string ImageSource { get; set; }
    public virtual string Description { get; set; }
  }
}
