/*
 * Enumerations passed as arguments to code-analysis attributes; three of them are bit flags.
 */
using System;
namespace Common.Annotations {
	public enum AssertionConditionType : int {
		IS_TRUE = 0,
		IS_FALSE = 1,
		IS_NULL = 2,
		IS_NOT_NULL = 3,
	}

	[Flags]
	public enum CollectionAccessType : int {
		None = 0,
		Read = 1,
		ModifyExistingContent = 2,
		/// <summary>
		/// 6 is ModifyExistingContent (2) plus bit 4.
		/// </summary>
		UpdatedContent = 6,
	}

	[Flags]
	public enum ImplicitUseKindFlags : int {
		/// <summary>
		/// 7 combines Access, Assign and InstantiatedWithFixedConstructorSignature.
		/// </summary>
		Default = 7,
		Access = 1,
		Assign = 2,
		InstantiatedWithFixedConstructorSignature = 4,
		InstantiatedNoFixedConstructorSignature = 8,
	}

	[Flags]
	public enum ImplicitUseTargetFlags : int {
		Default = 1,
		Itself = 1,
		Members = 2,
		WithMembers = 3,
	}
}
