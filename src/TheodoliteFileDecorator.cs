/*
 * Defines two attributes. ScopeAttribute applies at most once per assembly; it exposes its
 * constructor flag as read-only Primary and a separate settable Enabled. ReportAttribute can be
 * applied many times to almost any target and holds three settable booleans plus a settable Label.
 */
using System;
using System.Runtime.InteropServices;
using Brimeto.Vce.Data.DC;

[AttributeUsage( AttributeTargets.Assembly, AllowMultiple = false, Inherited = false ), ComVisible( true )]
internal sealed class ScopeAttribute : Attribute
{
  /// <summary>Constructor</summary>
  public ScopeAttribute( bool useIt )
  {
    enabled_ = useIt;
    rejectFile_ = true;
  }

  public bool Primary
  {
    get
    {
      return enabled_;
    }
  }

  /// <summary>
  /// Enabled does not depend on the constructor argument; it stays true until it is set explicitly.
  /// </summary>
  public bool Enabled
  {
    get
    {
      return rejectFile_;
    }
    set
    {
      rejectFile_ = value;
    }
  }

  bool enabled_;
  bool rejectFile_;
}

[AttributeUsage( AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct |
    AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Property |
    AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface |
    AttributeTargets.Parameter | AttributeTargets.Delegate, AllowMultiple = true, Inherited = false ), ComVisible( true )]
internal sealed class ReportAttribute : Attribute 
{
  /// <summary>
  /// Enabled, Hidden and Optional all default to true, so an attribute that sets nothing reports
  /// all three as true.
  /// </summary>
  public ReportAttribute()
  {
    included_ = true;
    append_ = true;
    tableName_ = "";
    onlyIfEnabled_ = true;
  }

  public bool Enabled
  {
    get { return included_; }
    set { included_ = value; }
  }

  public bool Hidden
  {
    get { return append_; }
    set { append_ = value; }
  }
  public string Label
  {
    get { return tableName_; }
    set { tableName_ = value; }
  }
  public bool Optional
  {
    get { return onlyIfEnabled_; }
    set { onlyIfEnabled_ = value; }
  }

  bool included_;
  bool append_;
  string tableName_ ;
  bool onlyIfEnabled_;
}
