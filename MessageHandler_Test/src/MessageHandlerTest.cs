using Microsoft.VisualStudio.TestTools.UnitTesting;

using IXSALIA.Monitor.NotificationManager;
using IXSALIA.Utilities.Logging;
using IXSALIA.Utilities.Notifications;
using System;
using System.Net.Mail;

namespace MessageHandler_Test
{
	/// <summary>
	///This is a test class for MessageHandlerTest and is intended
	///to contain all MessageHandlerTest Unit Tests
	///</summary>
	[TestClass()]
	public class MessageHandlerTest
	{


		private TestContext testContextInstance;

		/// <summary>
		///Gets or sets the test context which provides
		///information about and functionality for the current test run.
		///</summary>
		public TestContext TestContext
		{
			get
			{
				return testContextInstance;
			}
			set
			{
				testContextInstance = value;
			}
		}


		/// <summary>
		///A test for Check. Internal with non-restricted content.
		///</summary>
		[TestMethod()]
		public void CheckTest_InternalOnly()
		{
			// DateTime.Now makes the body differ per run, so the expected flag must not rely on
			// exact body text.
			BaseTest(" view this report on our business", String.Format("comprehensive sales report YTD: {0}", DateTime.Now),
			         ContentFlag.POLICY_NOTICE_INTERNAL_ONLY, true);
		}

		/// <summary>
		///A test for Check. Internal with blocked content.
		///</summary>
		[TestMethod()]
		public void CheckTest_Blocked()
		{
			BaseTest(" order confirmation error", String.Format(" credit card, 411121454632168 placed an order on {0}", DateTime.Now),
			         ContentFlag.POLICY_NOTICE_BLOCKED, true);
		}

		/// <summary>
		///A test for Check. Internal with normal content.
		///</summary>
		[TestMethod()]
		public void CheckTest_Ok()
		{
			BaseTest(" standard confiramtion email", " nothing much here ", ContentFlag.POLICY_NOTICE_OK, true);
		}

		/// <summary>
		///A test for Check with only internal recipients.
		///</summary>
		[TestMethod()]
		public void CheckTest_Internal_InternalOnly()
		{
			// Same content as CheckTest_InternalOnly, but with no second recipient the expected
			// flag becomes POLICY_NOTICE_OK.
			BaseTest(" view this report on our business", String.Format("comprehensive sales report YTD: {0}", DateTime.Now),
			         ContentFlag.POLICY_NOTICE_OK, false);
		}
		
		/// <summary>
		///A test for Check with only internal recipients.
		///</summary>
		[TestMethod()]
		public void CheckTest_Internal_Blocked()
		{
			// The card-like digit string still passes here because only internal recipients are
			// present.
			BaseTest(" order confirmation error", String.Format(" credit card, 411121454632168 placed an order on {0}", DateTime.Now),
			         ContentFlag.POLICY_NOTICE_OK, false);
		}
		
		/// <summary>
		///A test for Check with only internal recipients.
		///</summary>
		[TestMethod()]
		public void CheckTest_Internal_Ok()
		{
			BaseTest(" standard confiramtion email", " nothing much here ", ContentFlag.POLICY_NOTICE_OK, false);
		}
		
		/// <summary>
		/// Shared arrange/act/assert for every Check test. The first recipient is always added, so
		/// a message is never without recipients. When outgoing is true a second address on another
		/// domain is added, which makes the expected flag depend on content; when false the
		/// expected flag is always POLICY_NOTICE_OK.
		/// </summary>
		private void BaseTest(string subject, string body, ContentFlag expected, bool outgoing)
		{
			// The same handler setup is used in every test, so expected flags differ only by
			// subject, body and recipient set.
			string domain = "Accord";
			MessageHandler target = new MessageHandler(domain, new NullLogger());
			Notification email = new Notification();
			email.To.Add(new MailAddress("persion@corporation.com"));
			if (outgoing)
				email.To.Add(new MailAddress("other.person@competitor.com"));
			
			email.Body = body;
			email.Subject = subject;
			
			ContentFlag actual = target.Check(email);
			Assert.AreEqual(expected, actual);
		}
		
	}
}
