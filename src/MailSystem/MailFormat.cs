/*
 * Builds the message body for a Mail by choosing one template according to its MailType and
 * returning it as a string. MailMessage is the only public entry point. It sends control to
 * exactly one private builder, and that builder only reads fields of the Mail it is given. The
 * mail services set LogoUrl on the Mail before calling MailMessage and then assign the returned
 * string to MailMessage.Body. For that reason the order matters: set fields first, format second.
 * No state is kept between calls, so two calls with equal Mail values give equal strings.
 */
using LibNotifier;
using System;
using System.Linq;
using System.Net;

namespace MailSystem
{
    /// <summary>
    /// Turns a Mail into the HTML or text body for its MailType. Stateless, so each send may create
    /// a new instance.
    /// </summary>
    public class MailFormat
    {
        /// <summary>
        /// Based on mail type return Html string
        /// </summary>
        /// <param name="mail"></param>
        /// <returns></returns>
        public string MailMessage(Mail mail)
        {
            // An unmatched MailType falls through every branch and yields an empty body, with no
            // exception.
            string str = "";
            // The else-if chain tests MailType from top to bottom and stops at the first match, so
            // at most one builder runs for each call. Adding a new MailType needs a new branch
            // here as well as a new builder. Without one, the new type falls through to the
            // default value set above.
            if (mail.MailType == MailType.General)
            {
                // General and Error bodies are returned as given, with no encoding or template, so
                // the caller's Body is placed into an HTML message (IsBodyHtml is true in
                // SendMail) exactly as written.
                str = GetGeneralBody(mail);
            }
            else if (mail.MailType == MailType.Invitation)
            {
                // The invitation template reads five fields: LogoUrl, SenderName, Body, FolderNane
                // and SenderEmailAddress. SenderName and FolderNane each appear twice in the
                // output. For example, SenderName "Ann & Bo" becomes "Ann &amp; Bo" in both the
                // heading and the closing paragraph. Body is shown inside curly quotes, so a Body
                // of Lunch? renders as “Lunch?”. C# string concatenation turns a null LogoUrl into
                // an empty string, which gives src=''. That is the result when the logo file was
                // not found and the caller left LogoUrl unset.
                str = GetInvitationBody(mail);
            }
            else if (mail.MailType == MailType.Error)
            {
                // The error branch gives the same output as the general branch for the same Mail,
                // because both builders return Body unchanged. DefaultMailService.SendErrorMail
                // does not come through this method. It builds its own plain subject and body, so
                // this branch is reached only when a caller puts an Error-type Mail into
                // SendMail's list.
                str = GetErrorBody(mail);
            }
            else if (mail.MailType == MailType.UserNotification)
            {
                // The user-notification template reads only LogoUrl and SenderName. Body,
                // FolderNane and SenderEmailAddress are ignored here, so values set in them have
                // no effect on this output. The greeting takes the form "Hey, <encoded
                // SenderName>!". For example, "Lee" produces "Hey, Lee!".
                str = GetUserNotificationBody(mail);
            }
            else if (mail.MailType == MailType.AdminNotification)
            {
                str = GetAdminNotificationBody(mail);
            }
            // The string goes straight back to the caller, which stores it as the message body
            // without checking it. An unknown MailType and a General mail with an empty Body both
            // come back as "", so the caller cannot tell the two cases apart from the result
            // alone.
            return str;
        }

        /// <summary>
        /// Gets the general body.
        /// </summary>
        /// <param name="mail">The mail.</param>
        /// <returns></returns>
        private string GetGeneralBody(Mail mail)
        {
            // Returns the Body reference exactly as stored. If Body is null the result is null,
            // not "", which differs from the empty default used for an unmatched type. No encoding
            // is applied here, unlike the invitation template, which runs the same field through
            // HtmlEncode.
            return mail.Body;
        }

        /// <summary>
        /// Gets the invitation body.
        /// </summary>
        /// <param name="mail">The mail.</param>
        /// <returns></returns>
        private string GetInvitationBody(Mail mail)
        {
            // Every user-supplied value (SenderName, Body, FolderNane, SenderEmailAddress) goes
            // through WebUtility.HtmlEncode before being spliced in, so markup in them shows as
            // text. LogoUrl is inserted unencoded into a single-quoted src attribute, so it must
            // not contain a single quote. The senders set it to "cid:welletra-logo" to point at
            // the inline attachment.
            return @"<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'>
                        <html xmlns='http://www.w3.org/1999/xhtml'>
                        <head>
                        <meta http-equiv='Content-Type' content='text/html; charset=utf-8' />
                        <title>Welletra</title>
                        <style type='text/css'>
                        body, td, th {
	                        color: #202020;
                        }
                        body {
	                        background-color: #fff;
	                        margin: 0px;
	                        padding: 0px;
	                        font-family: Arial, Helvetica, sans-serif;
	                        text-align: center;
	                        font-size: 14px;
	                        line-height: 17px;
                        }
                        #mainpage {
	                        width: 100%;
	                        height: auto;
	                        margin: 0 auto;
                        }
                        .wrapper {
	                        width: 620px;
	                        height: auto;
	                        margin: 0 auto;
                        }
                        </style>
                        </head>

                        <body>
                        <div id='mainpage'>
                        <div class='wrapper'>
                          <div>
                            <div style='width:300px; height:247px; margin:0 auto;'><img src='" + mail.LogoUrl + @"' width='300' height='247' alt='Welletra' title='Welletra'/></div>
                            <p style='font-size:17px; font-weight:bold; margin-top:36px;text-align: center;'>Hey, " + WebUtility.HtmlEncode(mail.SenderName) + @" has invited you to use Welletra!</p>
                            <p style='font-size:12px; color:#707070; text-align: center; font-style:italic; margin-top:18px'>Welletra is a scheduling tool that leverages the cloud to access real time common availability for meetings and calls, regardless of calendar platform or enterprise-system differences among invitees.</p>
                            </br><p style='margin-top:22px;text-align: center;'>“" + WebUtility.HtmlEncode(mail.Body) + @"”</p>
                            <p style='margin-top:24px; text-align: center; '>You are invited to use Welletra with the group members of the <a href='https://www.dropbox.com/'>Dropbox</a> cloud folder </p>
                            <p style='text-align: center; '>“" + WebUtility.HtmlEncode(mail.FolderNane) + @"”!</p>
                            <p style='margin-top:26px; text-align: center; '>Please download the Welletra client from <a style='font-style:italic;' href='http://signup.welletra.example/'>www.welletra.example</a>
                              </p>
                            <p style='text-align:justify; text-align: center;  margin-top:48px'>Welletra requires users to have a Dropbox account. If you don’t have an account with Dropbox (and you really should, because it’s AWESOME), please visit <a href='https://www.dropbox.com/'>www.dropbox.com</a> to sign up for a new account, and then request  " + WebUtility.HtmlEncode(mail.SenderName) + @" (" + WebUtility.HtmlEncode(mail.SenderEmailAddress) + @") to give you access to the cloud folder (“" + WebUtility.HtmlEncode(mail.FolderNane) + @"”).</p>
                            <p style='margin-top:26px; text-align: center; '>Thank you for checking out Welletra. We hope it saves you lots of time and trouble! </p>
                            <p style='font-size:12px; color:#707070; text-align:left; font-style:italic; margin-top:50px; margin-bottom:20px;'>Copyright © 2012 Welletra, All rights reserved. </p>
                          </div>
                        </div>
                        </body>
                        </html>";
        }

        /// <summary>
        /// Gets the error body.
        /// </summary>
        /// <param name="mail">The mail.</param>
        /// <returns></returns>
        private string GetErrorBody(Mail mail)
        {
            // Body is returned as is, the same as in GetGeneralBody. Because SendMail sets
            // IsBodyHtml to true, an error text holding newline characters reaches the client as
            // HTML, where plain line breaks are treated as whitespace unless Body contains its own
            // markup such as <br/>.
            return mail.Body;
        }

        /// <summary>
        /// Gets the user notification body.
        /// </summary>
        /// <param name="mail">The mail.</param>
        /// <returns></returns>
        private string GetUserNotificationBody(Mail mail)
        {
            // Same shell and logo slot as the invitation template. Only SenderName is inserted
            // here, so the greeting addresses the person the notice is sent about.
            return @"<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'>
                        <html xmlns='http://www.w3.org/1999/xhtml'>
                        <head>
                        <meta http-equiv='Content-Type' content='text/html; charset=utf-8' />
                        <title>Welletra</title>
                        <style type='text/css'>
                        body, td, th {
	                        color: #202020;
                        }
                        body {
	                        background-color: #fff;
	                        margin: 0px;
	                        padding: 0px;
	                        font-family: Arial, Helvetica, sans-serif;
	                        text-align: center;
	                        font-size: 14px;
	                        line-height: 17px;
                        }
                        #mainpage {
	                        width: 100%;
	                        height: auto;
	                        margin: 0 auto;
                        }
                        .wrapper {
	                        width: 620px;
	                        height: auto;
	                        margin: 0 auto;
                        }
                        </style>
                        </head>

                        <body>
                        <div id='mainpage'>
                        <div class='wrapper'>
                          <div>
                            <div style='width:300px; height:247px; margin:0 auto;'><img src='" + mail.LogoUrl + @"' width='300' height='247' alt='Welletra' title='Welletra'/></div>
                            <p style='font-size:17px; font-weight:bold; margin-top:36px;text-align: center;'>Hey, " + WebUtility.HtmlEncode(mail.SenderName) + @"!</p>
                             <p style='font-size:17px; font-weight:bold; margin-top:36px;text-align: center;'>Thank you for checking out Welletra!</p>
                            <p style='font-size:12px; color:#707070; text-align: center; font-style:italic; margin-top:18px'>Welletra is a scheduling tool that leverages the cloud to access real time common availability for meetings and calls, regardless of calendar platform or enterprise-system differences among invitees.</p>

                            <p style='margin-top:26px; text-align: center; '>You can download our latest version at <a style='font-style:italic;' href='http://signup.welletra.example/'>www.welletra.example</a>
                              </p>
                            <p style='text-align:justify; text-align: center;  margin-top:48px'>Welletra requires users to have a Dropbox account. 
                                If you don’t have an account with Dropbox (and you really should, because it’s AWESOME), please visit <a href='https://www.dropbox.com/'>www.dropbox.com</a> to sign up for a new account.</p>
                            <p style='margin-top:26px; text-align: center; '>Please feel free to send us your comments at feedback@welletra.example.</p>
                            
                            <p style='font-size:12px; color:#707070; text-align:left; font-style:italic; margin-top:50px; margin-bottom:20px;'>Copyright © 2012 Welletra, All rights reserved. </p>
                          </div>
                        </div>
                        </body>
                        </html>";
        }

        /// <summary>
        /// Gets the admin notification body.
        /// </summary>
        /// <param name="mail">The mail.</param>
        /// <returns></returns>
        private string GetAdminNotificationBody(Mail mail)
        {
            // Reports SenderName and SenderEmailAddress, both HTML-encoded, so admins see who
            // created the account. No other Mail fields are read.
            return @"<!DOCTYPE html PUBLIC '-//W3C//DTD XHTML 1.0 Transitional//EN' 'http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd'>
                        <html xmlns='http://www.w3.org/1999/xhtml'>
                        <head>
                        <meta http-equiv='Content-Type' content='text/html; charset=utf-8' />
                        <title>Welletra</title>
                        <style type='text/css'>
                        body, td, th {
	                        color: #202020;
                        }
                        body {
	                        background-color: #fff;
	                        margin: 0px;
	                        padding: 0px;
	                        font-family: Arial, Helvetica, sans-serif;
	                        text-align: center;
	                        font-size: 14px;
	                        line-height: 17px;
                        }
                        #mainpage {
	                        width: 100%;
	                        height: auto;
	                        margin: 0 auto;
                        }
                        .wrapper {
	                        width: 620px;
	                        height: auto;
	                        margin: 0 auto;
                        }
                        </style>
                        </head>

                        <body>
                        <div id='mainpage'>
                        <div class='wrapper'>
                          <div>
                            <div style='width:300px; height:247px; margin:0 auto;'><img src='" + mail.LogoUrl + @"' width='300' height='247' alt='Welletra' title='Welletra'/></div>
                            <p style='font-size:17px; font-weight:bold; margin-top:36px;text-align: center;'>" + WebUtility.HtmlEncode(mail.SenderName) + @" (" + WebUtility.HtmlEncode(mail.SenderEmailAddress) + @") has created an account with Welletra!!</p>
                            <p style='font-size:12px; color:#707070; text-align: center; font-style:italic; margin-top:18px'>Welletra is a scheduling tool that leverages the cloud to access real time common availability for meetings and calls, regardless of calendar platform or enterprise-system differences among invitees.</p>   
                            <p style='font-size:12px; color:#707070; text-align:left; font-style:italic; margin-top:50px; margin-bottom:20px;'>Copyright © 2012 Welletra, All rights reserved. </p>
                          </div>
                        </div>
                        </body>
                        </html>";
        }
    }
}
