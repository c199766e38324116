<?xml version="1.0" encoding="utf-8"?>
<!--
  Print document -> XSL-FO for the ebprint renderer (PrintManagementServer.CreatePrintPDF).
  Input: Print / Headers (PrintHeader, PrintHeaderActual) / Options (FontSize, PageBreakAfterGroup, PageNumbersDisabled)
         / Columns / Column (Label, Width) / Data with PrintData rows (one element per column, in column order, plus
         PrintDataOptions) and GroupedPrintData (GroupLevel, KeyString, Value with rows or further groups); the client's
         printdocument / header, printoptions (printfontsize, pagebreakaftergroup, pagenumbersdisabled), columns / column
         (label, width), data is read the same way.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:fo="http://www.w3.org/1999/XSL/Format">
  <xsl:output method="xml" encoding="utf-8" indent="no"/>

  <xsl:variable name="columns" select="/*/Columns/Column | /*/columns/column"/>
  <xsl:variable name="options" select="/*/Options | /*/printoptions"/>
  <xsl:variable name="fontSize">
    <xsl:choose>
      <xsl:when test="number($options/FontSize | $options/printfontsize) &gt; 0"><xsl:value-of select="number($options/FontSize | $options/printfontsize)"/></xsl:when>
      <xsl:otherwise>10</xsl:otherwise>
    </xsl:choose>
  </xsl:variable>

  <xsl:template match="/*">
    <fo:root font-family="DejaVu Sans, sans-serif" font-size="{$fontSize}pt">
      <fo:layout-master-set>
        <fo:simple-page-master master-name="A4" page-width="210mm" page-height="297mm" margin="10mm">
          <fo:region-body margin-top="12mm" margin-bottom="8mm"/>
          <fo:region-before extent="10mm"/>
          <fo:region-after extent="6mm"/>
        </fo:simple-page-master>
      </fo:layout-master-set>
      <fo:page-sequence master-reference="A4">
        <fo:static-content flow-name="xsl-region-before">
          <fo:block font-weight="bold" font-size="{$fontSize + 2}pt">
            <xsl:choose>
              <xsl:when test="normalize-space(Headers/PrintHeaderActual) != ''"><xsl:value-of select="Headers/PrintHeaderActual"/></xsl:when>
              <xsl:otherwise><xsl:value-of select="Headers/PrintHeader | header"/></xsl:otherwise>
            </xsl:choose>
          </fo:block>
        </fo:static-content>
        <fo:static-content flow-name="xsl-region-after">
          <fo:block text-align="end">
            <xsl:if test="not($options/PageNumbersDisabled = 'true' or $options/pagenumbersdisabled = 'true')"><fo:page-number/></xsl:if>
          </fo:block>
        </fo:static-content>
        <fo:flow flow-name="xsl-region-body">
          <fo:table table-layout="fixed" width="100%" border-collapse="collapse">
            <xsl:for-each select="$columns">
              <fo:table-column>
                <xsl:attribute name="column-width">
                  <xsl:choose>
                    <xsl:when test="contains(Width | width, '%')"><xsl:value-of select="normalize-space(Width | width)"/></xsl:when>
                    <xsl:when test="number(Width | width) &gt; 0">proportional-column-width(<xsl:value-of select="number(Width | width)"/>)</xsl:when>
                    <xsl:otherwise>proportional-column-width(1)</xsl:otherwise>
                  </xsl:choose>
                </xsl:attribute>
              </fo:table-column>
            </xsl:for-each>
            <fo:table-header>
              <fo:table-row font-weight="bold" border-bottom="0.5pt solid black">
                <xsl:for-each select="$columns">
                  <fo:table-cell padding="1pt"><fo:block><xsl:value-of select="Label | label"/></fo:block></fo:table-cell>
                </xsl:for-each>
              </fo:table-row>
            </fo:table-header>
            <fo:table-body>
              <xsl:apply-templates select="Data/* | data/*"/>
              <xsl:if test="not(Data//PrintData | data//PrintData)">
                <fo:table-row><fo:table-cell number-columns-spanned="{count($columns)}"><fo:block/></fo:table-cell></fo:table-row>
              </xsl:if>
            </fo:table-body>
          </fo:table>
        </fo:flow>
      </fo:page-sequence>
    </fo:root>
  </xsl:template>

  <xsl:template match="GroupedPrintData">
    <fo:table-row font-weight="bold" keep-with-next.within-page="always">
      <xsl:if test="(parent::Data or parent::data) and preceding-sibling::GroupedPrintData and ($options/PageBreakAfterGroup = 'true' or $options/pagebreakaftergroup = 'true')">
        <xsl:attribute name="break-before">page</xsl:attribute>
      </xsl:if>
      <fo:table-cell number-columns-spanned="{count($columns)}" padding="1pt" padding-top="3pt">
        <fo:block start-indent="{GroupLevel * 3}mm"><xsl:value-of select="KeyString"/></fo:block>
      </fo:table-cell>
    </fo:table-row>
    <xsl:apply-templates select="Value/*"/>
  </xsl:template>

  <xsl:template match="PrintData">
    <fo:table-row border-bottom="0.2pt solid gray">
      <xsl:if test="PrintDataOptions/RowHeight &gt; 0">
        <xsl:attribute name="height"><xsl:value-of select="PrintDataOptions/RowHeight"/>mm</xsl:attribute>
      </xsl:if>
      <xsl:if test="PrintDataOptions/MarkPoorPresenceNotPresentedNotExcused = 'true'">
        <xsl:attribute name="color">red</xsl:attribute>
      </xsl:if>
      <xsl:if test="PrintDataOptions/MarkPoorPresenceNotPresentedButExcused = 'true'">
        <xsl:attribute name="font-style">italic</xsl:attribute>
      </xsl:if>
      <xsl:variable name="cells" select="*[local-name() != 'PrintDataOptions']"/>
      <xsl:for-each select="$columns">
        <xsl:variable name="i" select="position()"/>
        <fo:table-cell padding="1pt"><fo:block wrap-option="wrap"><xsl:value-of select="$cells[$i]"/></fo:block></fo:table-cell>
      </xsl:for-each>
    </fo:table-row>
  </xsl:template>
</xsl:stylesheet>
