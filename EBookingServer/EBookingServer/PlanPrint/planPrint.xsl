<?xml version="1.0" encoding="utf-8"?>
<!--
  Plan for the mobile application (PrintManagementServer.RequestPlanPrintRemote): the serialized DenniRozpis -> XHTML,
  one table of appointments per day. Embedded as dailyPlanPrint.xsl, dailyWithAllCalendarsPlanPrint.xsl,
  weeklyPlanPrint.xsl, monthlyPlanPrint.xsl and patientSummaryPrint.xsl (EBookingServer.csproj).
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns="http://www.w3.org/1999/xhtml">
  <xsl:output method="xml" encoding="utf-8" indent="no"/>

  <xsl:variable name="plan" select="/*[local-name()='DenniRozpis']"/>
  <xsl:variable name="phone" select="$plan/*[local-name()='PrintPhoneNumberColumn'] = 'true'"/>

  <xsl:template match="/">
    <html>
      <head><title><xsl:value-of select="$plan/*[local-name()='Header']"/></title></head>
      <body style="font-size:{$plan/*[local-name()='PrintFontSize']}pt">
        <xsl:for-each select="$plan/*[local-name()='Header' or local-name()='HeaderDailyPlan' or local-name()='CalendarName' or local-name()='PatientName'][normalize-space(.) != '']">
          <p><b><xsl:value-of select="."/></b></p>
        </xsl:for-each>
        <xsl:for-each select="$plan/*[local-name()='AppointmentsByDateCollection']/*">
          <h3><xsl:value-of select="*[local-name()='DatumText']"/></h3>
          <table border="1" cellspacing="0" cellpadding="2">
            <tr><th>Čas</th><th>Kalendář</th><th>Pacient</th><xsl:if test="$phone"><th>Telefon</th></xsl:if><th>Činnost</th><th>Poznámka</th></tr>
            <xsl:for-each select="*[local-name()='Appointments']/*">
              <tr>
                <td><xsl:value-of select="*[local-name()='BeginTimeText']"/> - <xsl:value-of select="*[local-name()='EndTimeText']"/></td>
                <td><xsl:value-of select="*[local-name()='CalendarLabel']"/></td>
                <td><xsl:value-of select="*[local-name()='Label']"/></td>
                <xsl:if test="$phone"><td><xsl:value-of select="*[local-name()='Phone']"/></td></xsl:if>
                <td><xsl:value-of select="*[local-name()='Activity']"/></td>
                <td><xsl:value-of select="*[local-name()='Note']"/></td>
              </tr>
            </xsl:for-each>
          </table>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
