/*
 * Marker attribute for JetBrains code analysis: MeansImplicitUse with WithMembers makes the
 * analyser treat the marked symbol and its members as used, with an optional comment.
 */
#nullable enable
using System;

namespace JetBrains.Annotations
{
  // This attribute is intended to mark publicly available API
  // which should not be removed and so is treated as used.
  [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
  [AttributeUsage(AttributeTargets.All, Inherited = false)]
  public sealed class PublicAPIAttribute : Attribute
  {
    [CanBeNull] public readonly string Comment;

    public PublicAPIAttribute() {}

    public PublicAPIAttribute([NotNull] string comment) => Comment = comment;
  }
}
