/*
 * Status severities, tagged with metadata for the type system, whose numbers center on Moderate at
 * 0.
 */
namespace Codabix.EntityModel
{
    [CodabixType(Name = "StatusSeverity", DisplayName = "Status Severity", Description = "Defines the CVSS (= Common Vulnerability Scoring System) based severity of a status.")]
    public enum CodabixEntityStatusSeverity
    {
        /// <summary>
        /// Declared from highest to lowest, but the numbers still rise with severity: Low -1 &lt;
        /// Moderate 0 &lt; High 1 &lt; Critical 2, and an unset value reads as Moderate.
        /// </summary>
        [CodabixTypeValue(Name = "Critical", DisplayName = "Critical", Description = "The status is critical and requires special attention.")] Critical = 2,
        [CodabixTypeValue(Name = "High", DisplayName = "High", Description = "The status is above moderate and may require attention.")] High = 1,
        [CodabixTypeValue(Name = "Moderate", DisplayName = "Moderate", Description = "The status is moderate and does not require attention.")] Moderate = 0,
        [CodabixTypeValue(Name = "Low", DisplayName = "Low", Description = "The status is below moderate and can be ignored.")] Low = -1,
    }
}
