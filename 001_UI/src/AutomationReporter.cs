/*
 * Declares a nested Report type and a static entry point that takes an email, a password and a
 * report.
 */
using UnityEngine;

public class AutomationReporter {

    public class Report {

        public Report() {

        }
    }

    public static void SendAutomationReport( string email, string pwd, Report report ) {

    }

}
