<?xml version="1.0" encoding="UTF-8"?>
<!-- The XSLT form of etax-rules.sch, as a Schematron compiler writes it: one SVRL failed-assert per broken rule. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:svrl="http://purl.oclc.org/dsdl/svrl" xmlns:inv="urn:valdaria:etax">
  <xsl:template match="/">
    <svrl:schematron-output>
      <xsl:for-each select="//inv:Invoice">
        <xsl:if test="not(normalize-space(inv:ID))">
          <svrl:failed-assert test="normalize-space(inv:ID)">
            <svrl:text>
              [E-001] The invoice has no ID.
            </svrl:text>
          </svrl:failed-assert>
        </xsl:if>
        <xsl:if test="not(number(inv:GrandTotal) &gt;= 0)">
          <svrl:failed-assert test="number(inv:GrandTotal) &gt;= 0">
            <svrl:text>
              [E-002] The grand total is negative.
            </svrl:text>
          </svrl:failed-assert>
        </xsl:if>
      </xsl:for-each>
    </svrl:schematron-output>
  </xsl:template>
</xsl:stylesheet>
