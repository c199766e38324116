<?xml version="1.0" encoding="utf-8"?>
<!--
  Tooltip of a pending eServices request (AppointmentRequestOperationModel.TooltipFlowDocument): the model document of
  GenerateModelDocument (<model> with the times, dates and isUnknownPatient as attributes, the request element as its
  child) -> XAML FlowDocument. Embedded as EBooking.appointmentRequestTooltip.xsl (EBooking.csproj).
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
  <xsl:output method="xml" encoding="utf-8" indent="no"/>

  <xsl:variable name="model" select="/model"/>
  <xsl:variable name="request" select="$model/*[1]"/>

  <xsl:template match="/">
    <FlowDocument>
      <Paragraph>
        <xsl:text>Datum: </xsl:text><xsl:value-of select="$model/@date"/>
        <LineBreak/>
        <xsl:text>Čas: </xsl:text><xsl:value-of select="$model/@beginTime"/><xsl:text> - </xsl:text><xsl:value-of select="$model/@endTime"/><xsl:text> (</xsl:text><xsl:value-of select="$model/@durationMinutes"/><xsl:text> min)</xsl:text>
        <xsl:if test="normalize-space($request/appointmenttype) != ''">
          <LineBreak/>
          <xsl:text>Činnost: </xsl:text><xsl:value-of select="$request/appointmenttype"/>
        </xsl:if>
      </Paragraph>
      <Paragraph>
        <xsl:text>Pacient: </xsl:text><xsl:value-of select="$request/patient/firstname"/><xsl:text> </xsl:text><xsl:value-of select="$request/patient/lastname"/>
        <xsl:choose>
          <xsl:when test="normalize-space($model/@dayOfBirth) != ''">
            <LineBreak/>
            <xsl:text>Datum narození: </xsl:text><xsl:value-of select="$model/@dayOfBirth"/>
          </xsl:when>
          <xsl:when test="normalize-space($model/@brokerDayOfBirth) != ''">
            <LineBreak/>
            <xsl:text>Datum narození: </xsl:text><xsl:value-of select="$model/@brokerDayOfBirth"/>
          </xsl:when>
        </xsl:choose>
        <xsl:if test="$model/@isUnknownPatient = 'True'">
          <LineBreak/>
          <xsl:text>Neznámý pacient</xsl:text>
        </xsl:if>
      </Paragraph>
      <xsl:if test="normalize-space($request/patientnote) != ''">
        <Paragraph>
          <xsl:text>Poznámka pacienta: </xsl:text><xsl:value-of select="$request/patientnote"/>
        </Paragraph>
      </xsl:if>
      <xsl:choose>
        <xsl:when test="normalize-space($request/institutionnote) != ''">
          <Paragraph>
            <xsl:text>Poznámka: </xsl:text><xsl:value-of select="$request/institutionnote"/>
          </Paragraph>
        </xsl:when>
        <xsl:when test="normalize-space($request/recommendedinstitutionnote) != ''">
          <Paragraph>
            <xsl:text>Poznámka: </xsl:text><xsl:value-of select="$request/recommendedinstitutionnote"/>
          </Paragraph>
        </xsl:when>
      </xsl:choose>
    </FlowDocument>
  </xsl:template>
</xsl:stylesheet>
