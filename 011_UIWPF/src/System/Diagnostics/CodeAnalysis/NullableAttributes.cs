/*
 * Defines internal NotNull and NotNullIfNotNull attributes in System.Diagnostics.CodeAnalysis; the
 * compiler's nullable analysis recognizes them by full name, so these definitions act like the
 * framework ones.
 */
namespace System.Diagnostics.CodeAnalysis;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.ReturnValue, Inherited = false)]
internal sealed class NotNullAttribute : Attribute {
	public NotNullAttribute() {
	}
}

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue, AllowMultiple = true, Inherited = false)]
internal sealed class NotNullIfNotNullAttribute : Attribute {
	public NotNullIfNotNullAttribute(string parameterName) {
		ParameterName = parameterName;
	}

	public string ParameterName { get; }
}
