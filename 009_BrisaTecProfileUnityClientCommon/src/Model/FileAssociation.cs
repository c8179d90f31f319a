/*
 * Maps a file Extension to an Executable with optional command-line options, under a Filter;
 * Filter, Extension and Executable are all Required for validation.
 */
using System.ComponentModel.DataAnnotations;
using BrisaTec.ProfileUnity.Client.Framework.Types;

namespace BrisaTec.ProfileUnity.Client.Common.Model;

public class FileAssociation
{
	[Required]
	public virtual Filter Filter { get; set; }

	[ExcludeFromComparison]
	[Required]
	public virtual string Extension { get; set; }

	[Required]
	public virtual string Executable { get; set; }

	public virtual string CommandLineOptions { get; set; }
}
